/*
 * Reports one progress change of a daily achievement: progress and completed-step counts before
 * and after the change, the increment, the reward granted, and the achievement's identity keys.
 * The online-growth and threshold fields are nullable and can be left unset.
 */
using System;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class DailyAchievementNotificationDto
{
    [Id(0)] public string NotificationId { get; set; } = string.Empty;
    [Id(1)] public string SourceKind { get; set; } = string.Empty;
    [Id(2)] public int ProgressBefore { get; set; }
    [Id(3)] public int ProgressAfter { get; set; }
    [Id(4)] public int Target { get; set; }
    [Id(5)] public int ProgressIncrement { get; set; }
    [Id(6)] public long RewardAmount { get; set; }
    [Id(7)] public bool IsCompleted { get; set; }
    /// <summary>
    /// Not nullable, so an unset value serializes as the default DateTime rather than as null.
    /// </summary>
    [Id(8)] public DateTime OccurredAtUtc { get; set; }
    [Id(9)] public int CompletedStepCountBefore { get; set; }
    [Id(10)] public int CompletedStepCountAfter { get; set; }
    [Id(11)] public int TotalStepCount { get; set; }
    [Id(12)] public string AchievementType { get; set; } = string.Empty;
    [Id(13)] public string CanonicalKey { get; set; } = string.Empty;
    [Id(14)] public string GroupKey { get; set; } = string.Empty;
    [Id(15)] public string GoalType { get; set; } = string.Empty;
    [Id(16)] public string? OnlineGrowthState { get; set; }
    [Id(17)] public string? OnlineGrowthStatus { get; set; }
    /// <summary>
    /// Nullable, so zero minutes online is distinct from no value given.
    /// </summary>
    [Id(18)] public int? OnlineMinutesToday { get; set; }
    [Id(19)] public long? NextRewardAmount { get; set; }
    [Id(20)] public int? ThresholdReached { get; set; }
    [Id(21)] public int? NextThreshold { get; set; }
}
