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
    public PlanPreflightContext()
    {
    }

    /// <summary>
    /// The session the preflight gates, where it runs, and the plan and trigger that started it;
    /// the plan id is the selected plan.
    /// </summary>
    public PlanPreflightContext(
        string sessionId,
        string workingDirectory,
        string projectId,
        string projectPath,
        string planId,
        string planName,
        string trigger)
    {
        SessionId = sessionId;
        WorkingDirectory = workingDirectory ?? string.Empty;
        ProjectId = projectId;
        ProjectPath = projectPath;
        SelectedPlanId = planId;
        PlanName = planName;
        Trigger = trigger;
    }

    public string SessionId { get; init; }

    public string ProjectId { get; init; }

    public string ProjectPath { get; init; }

    public string PlanName { get; init; }

    public string Trigger { get; init; }

    /// <summary>
    /// Empty rather than null when not set.
    /// </summary>
    public string WorkingDirectory { get; init; } = string.Empty;

    /// <summary>
    /// Null when no plan has been chosen.
    /// </summary>
    public string? SelectedPlanId { get; init; }
}
