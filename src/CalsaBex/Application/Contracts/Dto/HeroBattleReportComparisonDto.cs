/*
 * Compares the report day with the day before, giving a flag and the date of that day. It then
 * gives one previous value and delta for each metric: active heroes, executions, tool calls,
 * tokens, sessions, proposals and Quavazo net change. Each metric starts as a new object rather
 * than null.
 */
using System;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class HeroBattleReportComparisonDto
{
    [Id(0)] public bool HasPreviousDay { get; set; }
    [Id(1)] public string? PreviousDate { get; set; }
    [Id(2)] public HeroBattleReportComparisonMetricDto ActiveHeroCount { get; set; } = new();
    [Id(3)] public HeroBattleReportComparisonMetricDto ExecutionCount { get; set; } = new();
    [Id(4)] public HeroBattleReportComparisonMetricDto ToolCallCount { get; set; } = new();
    [Id(5)] public HeroBattleReportComparisonMetricDto TotalTokens { get; set; } = new();
    [Id(6)] public HeroBattleReportComparisonMetricDto SessionCreatedCount { get; set; } = new();
    [Id(7)] public HeroBattleReportComparisonMetricDto ProposalCount { get; set; } = new();
    [Id(8)] public HeroBattleReportComparisonMetricDto QuavazoNetChange { get; set; } = new();
}
