/*
 * The achievement part of a daily report: completed and total counts, a completion rate, the
 * latest unlock if any, and hints for achievements still pending.
 */
using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class HeroBattleReportAchievementSummaryDto
{
    [Id(0)] public bool HasArchiveData { get; set; }
    [Id(1)] public int CompletedCount { get; set; }
    [Id(2)] public int TotalCount { get; set; }
    [Id(3)] public double CompletionRate { get; set; }
    [Id(4)] public HeroBattleReportLatestUnlockedAchievementDto? LatestUnlocked { get; set; }
    [Id(5)] public List<HeroBattleReportPendingAchievementHintDto> PendingHints { get; set; } = [];
}
