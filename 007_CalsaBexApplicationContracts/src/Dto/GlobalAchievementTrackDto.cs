using System;
using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class GlobalAchievementTrackDto
{
    [Id(0)] public string AchievementType { get; set; } = string.Empty;
    [Id(1)] public int LifetimeCount { get; set; }
    [Id(2)] public string CurrentMilestoneFloor { get; set; } = string.Empty;
    [Id(3)] public string ProgressInCurrentMilestone { get; set; } = string.Empty;
    [Id(4)] public List<string> CompletedAllMilestones { get; set; } = [];
    [Id(5)] public string RewardPerMilestone { get; set; } = string.Empty;
    [Id(6)] public string TotalRewardEarned { get; set; } = string.Empty;
    [Id(7)] public DateTime? UpdatedAtUtc { get; set; }
    [Id(8)] public string GroupKey { get; set; } = string.Empty;
    [Id(9)] public string CategoryKey { get; set; } = string.Empty;
    [Id(10)] public string NameKey { get; set; } = string.Empty;
    [Id(11)] public string SourceHintKey { get; set; } = string.Empty;
    [Id(12)] public bool IsFirstExperience { get; set; }
    [Id(13)] public string LastCompletedMilestone { get; set; } = string.Empty;
    [Id(14)] public string NextMilestone { get; set; } = string.Empty;
    [Id(15)] public int ProgressTarget { get; set; }
    [Id(16)] public int LastRewardAmount { get; set; }
    [Id(17)] public string RawProgressValue { get; set; } = string.Empty;
    [Id(18)] public string ProgressUnitSize { get; set; } = string.Empty;
    [Id(19)] public string RemainingRawProgressToNextMilestone { get; set; } = string.Empty;
    [Id(20)] public DateTime? CompletedAtUtc { get; set; }
}
