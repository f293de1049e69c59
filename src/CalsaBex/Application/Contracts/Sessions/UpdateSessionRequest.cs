/*
 * Carries a session update with a required title and an optional description, status and metadata.
 */
using System.ComponentModel.DataAnnotations;
using CalsaBex.Models;

namespace CalsaBex.Application.Contracts.Sessions;

public class UpdateSessionRequest
{
    [Required]
    public string Title { get; set; } = string.Empty;

    public string? Description { get; set; }

    public SessionStatus? Status { get; set; }

    /// <summary>
    /// 会话元数据（JSON格式）
    /// </summary>
    public string? Metadata { get; set; }
}
