#pragma warning disable CS8618
#nullable disable
using CalsaBex.Models;

namespace CalsaBex.Application.Services;

/// <summary>
/// Executes a due scheduled plan and returns the created session response.
/// </summary>
public interface IScheduledPlanRunner
{
    /// <summary>
    /// trigger records what started the run; confirmationSkippedReason is given when confirmation
    /// was skipped.
    /// </summary>
    Task<SessionResponseDto> RunAsync(
        ScheduledPlan plan,
        string trigger,
        CancellationToken cancellationToken = default,
        string? confirmationSkippedReason = null);
}
