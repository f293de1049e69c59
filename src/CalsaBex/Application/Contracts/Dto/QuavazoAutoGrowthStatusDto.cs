/*
 * Daily auto-growth progress: status, online minutes and amount earned today against a daily cap,
 * current and optional next milestone, optional next reward, last heartbeat time and the UTC day
 * key.
 */
using System;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class QuavazoAutoGrowthStatusDto
{
    [Id(0)] public string Status { get; set; } = string.Empty;
    [Id(1)] public int OnlineMinutesToday { get; set; }
    [Id(2)] public long EarnedToday { get; set; }
    [Id(3)] public long DailyCap { get; set; }
    [Id(4)] public int CurrentMilestoneMinutes { get; set; }
    [Id(5)] public int? NextMilestoneMinutes { get; set; }
    [Id(6)] public long? NextRewardAmount { get; set; }
    [Id(7)] public DateTime? LastHeartbeatAtUtc { get; set; }
    [Id(8)] public string TodayKeyUtc { get; set; } = string.Empty;
}
