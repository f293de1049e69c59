using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace CalsaBex.Application.Contracts.Dto;

/// <summary>
/// Error details for quick action execution failures
/// </summary>
public class QuickActionErrorDto
{
    /// <summary>
    /// Machine-readable error code for programmatic handling
    /// </summary>
    [Required]
    [StringLength(100)]
    [JsonPropertyName("code")]
    public string Code { get; set; } = string.Empty;

    /// <summary>
    /// Human-readable error message with context
    /// </summary>
    [Required]
    [StringLength(1000)]
    [JsonPropertyName("message")]
    public string Message { get; set; } = string.Empty;

    /// <summary>
    /// Additional context-specific error information
    /// </summary>
    [JsonPropertyName("details")]
    public object? Details { get; set; }

    /// <summary>
    /// Error timestamp in ISO 8601 format (UTC)
    /// </summary>
    [Required]
    [JsonPropertyName("timestamp")]
    public string Timestamp { get; set; } = DateTime.UtcNow.ToString("o");

    /// <summary>
    /// Request correlation ID for error tracking
    /// </summary>
    [Required]
    [StringLength(50)]
    [JsonPropertyName("correlationId")]
    public string CorrelationId { get; set; } = string.Empty;
}

/// <summary>
/// Response for quick action execution
/// </summary>
public class QuickActionResponseDto
{
    /// <summary>
    /// Whether the execution was successful (exit code 0)
    /// </summary>
    [Required]
    public bool Success { get; set; }

    /// <summary>
    /// Process exit code
    /// </summary>
    [Required]
    public int ExitCode { get; set; }

    /// <summary>
    /// Standard output from command (may be chunked in real-time updates)
    /// </summary>
    public string? Output { get; set; }

    /// <summary>
    /// Standard error output from command (may be chunked in real-time updates)
    /// </summary>
    public string? Error { get; set; }

    /// <summary>
    /// Total execution time in milliseconds
    /// </summary>
    [Required]
    public long ExecutionTimeMs { get; set; }

    /// <summary>
    /// Detailed error information if execution failed
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public QuickActionErrorDto? ErrorDetails { get; set; }

    /// <summary>
    /// Request correlation ID (echoed from request)
    /// </summary>
    [Required]
    [StringLength(50)]
    public string CorrelationId { get; set; } = string.Empty;
}
