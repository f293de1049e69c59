/*
 * An event for a reached achievement milestone: which achievement and its source, the lifetime
 * count, the milestone completed and its reward, the next milestone if any, and when it occurred
 * in UTC.
 */
using System;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class GlobalAchievementNotificationDto
{
    [Id(0)] public string NotificationId { get; set; } = string.Empty;
    [Id(1)] public string SourceKind { get; set; } = string.Empty;
    [Id(2)] public string AchievementType { get; set; } = string.Empty;
    [Id(3)] public int LifetimeCount { get; set; }
    [Id(4)] public int CompletedMilestone { get; set; }
    [Id(5)] public long RewardAmount { get; set; }
    [Id(6)] public int? NextMilestone { get; set; }
    [Id(7)] public bool CompletedAllMilestones { get; set; }
    [Id(8)] public DateTime OccurredAtUtc { get; set; }
    /// <summary>
    /// These two optional fields give the size of one progress unit and the raw progress still
    /// needed for the next milestone. Either may be null.
    /// </summary>
    [Id(9)] public long? ProgressUnitSize { get; set; }
    [Id(10)] public long? RemainingRawProgressToNextMilestone { get; set; }
}
