/*
 * Progress of one achievement type for a user. It covers the lifetime count, the current milestone
 * floor and progress within it, and the reward per milestone and in total. It also holds
 * localisation keys for group, category, name and source hint, a first-experience flag, and
 * optional milestone, target and completion fields.
 */
using System;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class GlobalAchievementTrackDto
{
    [Id(0)] public string AchievementType { get; set; } = string.Empty;
    [Id(1)] public int LifetimeCount { get; set; }
    [Id(2)] public int CurrentMilestoneFloor { get; set; }
    [Id(3)] public int ProgressInCurrentMilestone { get; set; }
    [Id(4)] public bool CompletedAllMilestones { get; set; }
    [Id(5)] public long RewardPerMilestone { get; set; }
    [Id(6)] public long TotalRewardEarned { get; set; }
    [Id(7)] public DateTime? UpdatedAtUtc { get; set; }
    [Id(8)] public string GroupKey { get; set; } = string.Empty;
    [Id(9)] public string CategoryKey { get; set; } = string.Empty;
    [Id(10)] public string NameKey { get; set; } = string.Empty;
    [Id(11)] public string SourceHintKey { get; set; } = string.Empty;
    [Id(12)] public bool IsFirstExperience { get; set; }
    [Id(13)] public int? LastCompletedMilestone { get; set; }
    [Id(14)] public int? NextMilestone { get; set; }
    [Id(15)] public int? ProgressTarget { get; set; }
    [Id(16)] public long? LastRewardAmount { get; set; }
    /// <summary>
    /// RawProgressValue, ProgressUnitSize and RemainingRawProgressToNextMilestone carry raw
    /// progress beside the whole-number count fields. All three are optional and may be null.
    /// </summary>
    [Id(17)] public long? RawProgressValue { get; set; }
    [Id(18)] public long? ProgressUnitSize { get; set; }
    [Id(19)] public long? RemainingRawProgressToNextMilestone { get; set; }
    [Id(20)] public DateTime? CompletedAtUtc { get; set; }
}
