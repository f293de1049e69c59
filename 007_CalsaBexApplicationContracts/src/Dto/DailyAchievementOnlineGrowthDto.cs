using System;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class DailyAchievementOnlineGrowthDto
{
    [Id(0)] public string State { get; set; } = string.Empty;
    [Id(1)] public string OnlineMinutesToday { get; set; } = string.Empty;
    [Id(2)] public string EarnedToday { get; set; } = string.Empty;
    [Id(3)] public int DailyCap { get; set; }
    [Id(4)] public int CurrentMilestoneMinutes { get; set; }
    [Id(5)] public DateTime? LastHeartbeatAtUtc { get; set; }
    [Id(6)] public DateTime? TodayKeyUtc { get; set; }
    [Id(7)] public string Status { get; set; } = string.Empty;
    [Id(8)] public int NextMilestoneMinutes { get; set; }
    [Id(9)] public int NextRewardAmount { get; set; }
}
