using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace CalsaBex.DomainServices;

/// <summary>
/// Executes predefined quick action commands with parameter substitution.
/// Supports both Shell (soffice.com) and PowerShell (clone.ps1) command types.
/// </summary>
public interface IQuickActionExecutor
{
    /// <summary>
    /// Executes a quick action command with the specified parameters.
    /// </summary>
    /// <param name="command">The command to execute (e.g., soffice.com, clone.ps1)</param>
    /// <param name="workingDirectory">The working directory for the command</param>
    /// <param name="parameters">Parameter key-value pairs for command substitution</param>
    /// <param name="correlationId">Correlation ID for logging and tracking</param>
    /// <param name="cancellationToken">Cancellation token for async operation cancellation</param>
    /// <returns>Execution result containing success status, output, and error information</returns>
    Task<QuickActionExecutionResult> ExecuteAsync(
        string command,
        string workingDirectory,
        Dictionary<string, string> parameters,
        string correlationId,
        CancellationToken cancellationToken = default);
}
