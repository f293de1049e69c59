#pragma warning disable CS8618
#nullable disable
using CalsaBex.Models;

namespace CalsaBex.Application.Services;

/// <summary>
/// Service that executes a plan preflight command and determines whether execution should proceed.
/// </summary>
public interface IPlanPreflightRunner
{
    /// <summary>
    /// Runs the preflight; the result decides whether plan execution goes ahead.
    /// </summary>
    Task<PlanPreflightResult> RunAsync(
        PlanPreflight preflight,
        PlanPreflightContext context,
        CancellationToken cancellationToken = default);
}

/// <summary>
/// Context passed to preflight plan selection.
/// </summary>
public sealed class PlanPreflightContext
{
    /// <summary>
    /// Empty rather than null when not set.
    /// </summary>
    public string WorkingDirectory { get; init; } = string.Empty;

    /// <summary>
    /// Null when no plan has been chosen.
    /// </summary>
    public string? SelectedPlanId { get; init; }
}
