using Microsoft.Extensions.Logging;
using CalsaBex.Application.Contracts.Dto;

namespace CalsaBex.DomainServices;

/// <summary>
/// Quick action execution result
/// </summary>
public class QuickActionExecutionResult
{
    /// <summary>
    /// Success and ExitCode are set independently; nothing here ties one to the other.
    /// </summary>
    public bool Success { get; set; }
    public int ExitCode { get; set; }
    public string? Output { get; set; }
    public string? Error { get; set; }
    public long ExecutionTimeMs { get; set; }
    public QuickActionErrorDto? ErrorDetails { get; set; }
}
