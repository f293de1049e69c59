using Orleans;
using CalsaBex.DomainServices;

namespace CalsaBex.Orleans.State;

/// <summary>
/// Persisted progression state for all known heroes.
/// </summary>
[GenerateSerializer]
[Alias("CalsaBex.Orleans.State.HeroProgressionState")]
public sealed class HeroProgressionState
{
    /// <summary>
    /// Numeric Id values, not declaration order, identify each member in the serialized form, so an
    /// existing Id must never be reused or renumbered.
    /// </summary>
    [Id(0)] public long CurveAnchorXp { get; set; }

    /// <summary>Per-hero grant-window state.</summary>
    [Id(8)] public Dictionary<string, HeroProgressionGrantWindowState> GrantWindowStateByHeroId { get; set; } = new();

    /// <summary>Whether the backfill has completed.</summary>
    [Id(1)] public bool IsBackfillCompleted { get; set; }

    /// <summary>Pending grant deltas keyed by HeroId.</summary>
    [Id(2)] public Dictionary<string, HeroProgressionPendingDelta> PendingByHeroId { get; set; } = new();

    /// <summary>Execution IDs already reflected in pending state.</summary>
    [Id(3)] public Dictionary<string, DateTime> ProcessedExecutionIds { get; set; } = new();
    /// <summary>
    /// Stored separately from the pending dictionary, so nothing shown keeps it equal to any count
    /// of entries.
    /// </summary>
    [Id(4)] public int PendingEventCount { get; set; }
    [Id(5)] public DateTime? LastBackfillAtUtc { get; set; }
    [Id(6)] public DateTime? LastSuccessfulFlushAtUtc { get; set; }
    /// <summary>
    /// New instances start at 1 rather than 0.
    /// </summary>
    [Id(7)] public int ProgressionVersion { get; set; } = 1;
}
