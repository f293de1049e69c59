/*
 * Two Orleans-serializable state classes: a hero's active and last completed adventure run with
 * completion bookkeeping and already-processed probe ids, and a dungeon member's identity,
 * executor settings and experience progress. Each Id value numbers a property in the serialized
 * form, so Ids must stay unique and unchanged within a class for stored state to be read back.
 */
using CalsaBex.Application.Contracts.Dto;

namespace CalsaBex.Orleans.State;

[global::Orleans.GenerateSerializer]
public sealed class HeroGamePlayState
{
    [global::Orleans.Id(0)]
    public AdventureRunSnapshotDto? ActiveRun { get; set; }

    [global::Orleans.Id(1)]
    public AdventureRunSnapshotDto? LastCompletedRun { get; set; }

    [global::Orleans.Id(2)]
    public HashSet<string> ProcessedProbeIds { get; set; } = new(StringComparer.Ordinal);

    [global::Orleans.Id(3)]
    public DateTime? UpdatedAtUtc { get; set; }

    [global::Orleans.Id(4)]
    public DateTime? CompletionAvailableAtUtc { get; set; }

    [global::Orleans.Id(5)]
    public bool IsCompletionInProgress { get; set; }
}

[global::Orleans.GenerateSerializer]
public class HeroDungeonMemberState
{
    [global::Orleans.Id(0)]
    public Guid HeroId { get; set; }

    [global::Orleans.Id(1)]
    public string Name { get; set; } = string.Empty;

    [global::Orleans.Id(2)]
    public string? Icon { get; set; }

    [global::Orleans.Id(3)]
    public string? Description { get; set; }

    [global::Orleans.Id(4)]
    public CalsaBex.Models.AIProviderType ExecutorType { get; set; } = CalsaBex.Models.AIProviderType.ClaudeHelper;

    [global::Orleans.Id(5)]
    public bool IsEnabled { get; set; } = true;

    [global::Orleans.Id(6)]
    public bool IsMissing { get; set; }

    [global::Orleans.Id(7)]
    public string HeroKey { get; set; } = string.Empty;

    [global::Orleans.Id(8)]
    public int CurrentLevel { get; set; } = 1;

    [global::Orleans.Id(9)]
    public long TotalExperience { get; set; }

    [global::Orleans.Id(10)]
    public long CurrentLevelStartExperience { get; set; }

    /// <summary>
    /// This and RemainingExperienceToNextLevel both default to 100, matching a fresh level-1 member
    /// whose total and level-start experience are zero.
    /// </summary>
    [global::Orleans.Id(11)]
    public long NextLevelExperience { get; set; } = 100;

    [global::Orleans.Id(12)]
    public double ExperienceProgressPercent { get; set; }

    [global::Orleans.Id(13)]
    public long RemainingExperienceToNextLevel { get; set; } = 100;
}
