/*
 * Serializable Orleans state for hero progression. It holds pending per-hero deltas and grant
 * windows keyed by hero id ignoring case, and execution ids with timestamps keyed
 * case-sensitively. It also keeps counters, a version, and backfill and flush times.
 */
#nullable disable

using System;
using Orleans;
using CalsaBex.DomainServices;

namespace CalsaBex.Orleans.State;

[GenerateSerializer]
[Alias("CalsaBex.Orleans.State.HeroProgressionState")]
public sealed class HeroProgressionState
{
    /// <summary>
    /// Each Id number identifies its member in stored state, so existing numbers must stay
    /// unchanged when members are added.
    /// </summary>
    [Id(0)]
    public long CurveAnchorXp { get; set; } = 146000L;

    [Id(1)]
    public bool IsBackfillCompleted { get; set; }

    [Id(2)]
    public System.Collections.Generic.Dictionary<string, HeroProgressionPendingDelta> PendingByHeroId { get; set; }
        = new(StringComparer.OrdinalIgnoreCase);

    [Id(3)]
    public System.Collections.Generic.Dictionary<string, DateTime> ProcessedExecutionIds { get; set; }
        = new(StringComparer.Ordinal);

    [Id(4)]
    public int PendingEventCount { get; set; }

    [Id(5)]
    public DateTime? LastBackfillAtUtc { get; set; }

    [Id(6)]
    public DateTime? LastSuccessfulFlushAtUtc { get; set; }

    [Id(7)]
    public int ProgressionVersion { get; set; }

    [Id(8)]
    public System.Collections.Generic.Dictionary<string, HeroProgressionGrantWindowState> GrantWindowStateByHeroId { get; set; }
        = new(StringComparer.OrdinalIgnoreCase);
}
