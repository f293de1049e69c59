/*
 * Orleans-serialized gameplay state for a hero: the active and last completed adventure runs, the
 * probe ids already handled, and the completion timing flags.
 */
using Orleans;
using Orleans.Serialization;
using CalsaBex.Application.Contracts.Dto;

namespace CalsaBex.Orleans.State;

[GenerateSerializer]
[Alias("PCode.Orleans.State.HeroGamePlayState")]
public sealed class HeroGamePlayState
{
    [Id(0)]
    public AdventureRunSnapshotDto? ActiveRun { get; set; }

    [Id(1)]
    public AdventureRunSnapshotDto? LastCompletedRun { get; set; }

    /// <summary>
    /// Uses the default string comparer, so probe ids match case-sensitively.
    /// </summary>
    [Id(2)]
    public HashSet<string> ProcessedProbeIds { get; set; } = [];

    [Id(3)]
    public DateTime? UpdatedAtUtc { get; set; }

    [Id(4)]
    public DateTime? CompletionAvailableAtUtc { get; set; }

    [Id(5)]
    public bool IsCompletionInProgress { get; set; }
}
