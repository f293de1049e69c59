#pragma warning disable CS8618
#nullable disable
using CalsaBex.Models;

namespace CalsaBex.Application.Services;

/// <summary>
/// Executes a scheduled plan using the Agent CLI to perform the plan description.
/// </summary>
public interface IScheduledPlanExecutor
{
    /// <summary>
    /// Runs the plan through an Agent CLI session.
    /// </summary>
    Task<SessionResponseDto> RunAsync(
        ScheduledPlan plan,
        string trigger,
        CancellationToken cancellationToken = default,
        string? confirmationSkippedReason = null);
}
