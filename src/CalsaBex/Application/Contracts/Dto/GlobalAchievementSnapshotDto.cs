/*
 * A user's achievement state at one moment: the total reward earned, a track per achievement type,
 * product behaviour groups, the latest notification and unlock, and a stale flag.
 */
using System;
using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class GlobalAchievementSnapshotDto
{
    [Id(0)] public string UserId { get; set; } = string.Empty;
    [Id(1)] public DateTime? UpdatedAtUtc { get; set; }
    [Id(2)] public long TotalRewardEarned { get; set; }
    [Id(3)] public GlobalAchievementNotificationDto? LatestNotification { get; set; }
    [Id(4)] public AchievementUnlockContextDto? LatestUnlock { get; set; }
    [Id(5)] public bool IsStale { get; set; }
    [Id(6)] public List<GlobalAchievementTrackDto> Tracks { get; set; } = [];
    [Id(7)] public List<AchievementProductBehaviorGroupDto> ProductBehaviorGroups { get; set; } = [];
    /// <summary>
    /// This holds a key for looking up a message, not the message text itself.
    /// </summary>
    [Id(8)] public string? ErrorMessageKey { get; set; }
}
