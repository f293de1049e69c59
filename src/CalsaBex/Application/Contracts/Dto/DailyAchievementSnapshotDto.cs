/*
 * Holds one user's daily-achievement state for a cycle: timing marks, overall progress against
 * target, per-achievement items, online growth, behavior groups, the latest notification and
 * unlock, a staleness flag and an optional error message key.
 */
using System;
using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.Dto;

public class DailyAchievementSnapshotDto
{
    public string UserId { get; set; } = string.Empty;

    public string CycleKey { get; set; } = string.Empty;

    public DateTime? CycleStartedAtUtc { get; set; }

    public DateTime? LastSeenAtUtc { get; set; }

    public DateTime? NextRefreshAtUtc { get; set; }

    public DateTime? UpdatedAtUtc { get; set; }

    public int TotalProgress { get; set; }

    public int TotalTarget { get; set; }

    public List<DailyAchievementItemDto> Achievements { get; set; } = new();

    public DailyAchievementOnlineGrowthDto OnlineGrowth { get; set; } = new();

    public List<AchievementProductBehaviorGroupDto> ProductBehaviorGroups { get; set; } = new();

    /// <summary>
    /// Unlike the collections and OnlineGrowth, which start non-null, the latest notification and
    /// unlock may be null.
    /// </summary>
    public DailyAchievementNotificationDto? LatestNotification { get; set; }

    public AchievementUnlockContextDto? LatestUnlock { get; set; }

    public bool IsStale { get; set; }

    public string? ErrorMessageKey { get; set; }
}
