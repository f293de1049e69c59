/*
 * Serializable details of one achievement unlock: notification id, type, group and category,
 * reward amount and UTC time. Threshold and milestone are optional and may be absent.
 */
using System;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class AchievementUnlockContextDto
{
    [Id(0)] public string NotificationId { get; set; } = string.Empty;
    [Id(1)] public string AchievementType { get; set; } = string.Empty;
    [Id(2)] public string GroupKey { get; set; } = string.Empty;
    [Id(3)] public string CategoryKey { get; set; } = string.Empty;
    [Id(4)] public long RewardAmount { get; set; }
    [Id(5)] public DateTime OccurredAtUtc { get; set; }
    [Id(6)] public int? Threshold { get; set; }
    [Id(7)] public int? Milestone { get; set; }
}
