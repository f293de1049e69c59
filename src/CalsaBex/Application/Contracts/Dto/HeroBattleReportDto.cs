/*
 * The hero report for one date: when and in which time zone it was made, and the UTC span it
 * covers. It also holds a summary, achievements, Quavazo data, activity, comparison, executor
 * totals, projects and a row per hero.
 */
using System;
using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class HeroBattleReportDto
{
    [Id(0)] public string ReportDate { get; set; } = string.Empty;
    [Id(1)] public DateTime GeneratedAtUtc { get; set; }
    [Id(2)] public string TimeZoneId { get; set; } = string.Empty;
    [Id(3)] public DateTime? CoveredStartUtc { get; set; }
    [Id(4)] public DateTime? CoveredEndUtc { get; set; }
    /// <summary>
    /// Summary, Quavazo, ActivitySummary and Comparison have no initializer and stay null until
    /// set. The other members start as empty objects or lists.
    /// </summary>
    [Id(5)] public HeroBattleReportSummaryDto Summary { get; set; }
    [Id(6)] public HeroBattleReportAchievementSummaryDto Achievements { get; set; } = new();
    [Id(7)] public HeroBattleReportQuavazoDto Quavazo { get; set; }
    [Id(8)] public HeroBattleReportActivitySummaryDto ActivitySummary { get; set; }
    [Id(9)] public HeroBattleReportComparisonDto Comparison { get; set; }
    [Id(10)] public List<HeroBattleReportExecutorDto> Executors { get; set; } = [];
    [Id(11)] public HeroBattleReportProjectsDto Projects { get; set; } = new();
    [Id(12)] public List<HeroBattleReportHeroDto> Heroes { get; set; } = [];
}
