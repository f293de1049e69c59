using System.ComponentModel.DataAnnotations;

namespace CalsaBex.Application.Contracts.Dto;

/// <summary>
/// Command parameters for executing a quick action
/// </summary>
public class QuickActionCommandDto
{
    /// <summary>
    /// Project ID for working directory context
    /// </summary>
    [Required]
    public Guid ProjectId { get; set; }

    /// <summary>
    /// Optional subpath within the project for working directory
    /// </summary>
    [StringLength(500)]
    public string? SubPath { get; set; }

    /// <summary>
    /// The quick action command to execute (e.g., "claude-version")
    /// </summary>
    [Required]
    [StringLength(1000)]
    public string Command { get; set; } = string.Empty;

    /// <summary>
    /// Optional parameters for the command
    /// </summary>
    public Dictionary<string, string>? Parameters { get; set; }

    /// <summary>
    /// Client-generated correlation ID for request tracking
    /// </summary>
    [Required]
    [StringLength(50)]
    public string CorrelationId { get; set; } = string.Empty;
}
