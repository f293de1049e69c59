/*
 * Holds two Orleans-serializable data shapes with no logic of their own: a per-type snapshot of
 * achievement counts, milestones, rewards and display keys, and a request carrying a token count
 * with a dedupe key and time.
 */
using System;
using Orleans;

namespace CalsaBex.Orleans;

/// <summary>
/// Orleans matches serialized members by these Id numbers rather than by name, so existing Ids must
/// not be renumbered or reused once data is stored or in flight; new members take the next free Id.
/// </summary>
[GenerateSerializer]
public sealed class GlobalAchievementTrack
{
    [Id(0)]
    public string AchievementType { get; set; } = string.Empty;

    [Id(1)]
    public int LifetimeCount { get; set; }

    /// <summary>
    /// Nullable members stay null when never assigned, which keeps "not set" distinct from zero.
    /// </summary>
    [Id(2)]
    public int? LastCompletedMilestone { get; set; }

    [Id(3)]
    public int? NextMilestone { get; set; }

    [Id(4)]
    public int CurrentMilestoneFloor { get; set; }

    [Id(5)]
    public int ProgressInCurrentMilestone { get; set; }

    [Id(6)]
    public int? ProgressTarget { get; set; }

    [Id(7)]
    public bool CompletedAllMilestones { get; set; }

    [Id(8)]
    public long RewardPerMilestone { get; set; }

    [Id(9)]
    public long TotalRewardEarned { get; set; }

    [Id(10)]
    public long? LastRewardAmount { get; set; }

    [Id(11)]
    public DateTime? UpdatedAtUtc { get; set; }

    [Id(12)]
    public long? RawProgressValue { get; set; }

    [Id(13)]
    public long? ProgressUnitSize { get; set; }

    [Id(14)]
    public long? RemainingRawProgressToNextMilestone { get; set; }

    [Id(15)]
    public string? GroupKey { get; set; }

    [Id(16)]
    public string? CategoryKey { get; set; }

    [Id(17)]
    public string? NameKey { get; set; }

    [Id(18)]
    public string? SourceHintKey { get; set; }

    [Id(19)]
    public DateTime? CompletedAtUtc { get; set; }

    [Id(20)]
    public bool IsFirstExperience { get; set; }
}

[GenerateSerializer]
public sealed class GlobalAchievementTokenConsumptionRequest
{
    /// <summary>
    /// Defaults to an empty string rather than null when a request is built without setting it.
    /// </summary>
    [Id(0)]
    public string SourceDedupeKey { get; set; } = string.Empty;

    [Id(1)]
    public DateTime OccurredAtUtc { get; set; }

    [Id(2)]
    public long TokenCount { get; set; }
}
