/*
 * The most recent achievement unlock: its keys, source, UTC time, progress reached against the
 * target, and reward amount.
 */
using System;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class HeroBattleReportLatestUnlockedAchievementDto
{
    [Id(0)] public string CanonicalKey { get; set; } = string.Empty;
    [Id(1)] public string NameKey { get; set; } = string.Empty;
    [Id(2)] public string SourceKind { get; set; } = string.Empty;
    [Id(3)] public DateTime UnlockedAtUtc { get; set; }
    [Id(4)] public int ProgressAfter { get; set; }
    [Id(5)] public int Target { get; set; }
    [Id(6)] public long RewardAmount { get; set; }
}
