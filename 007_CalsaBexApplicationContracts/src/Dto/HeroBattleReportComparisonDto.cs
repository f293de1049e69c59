using System;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class HeroBattleReportComparisonDto
{
    [Id(0)] public bool HasPreviousDay { get; set; }
    [Id(1)] public DateTime? PreviousDate { get; set; }
    [Id(2)] public int ActiveHeroCount { get; set; }
    [Id(3)] public int ExecutionCount { get; set; }
    [Id(4)] public int ToolCallCount { get; set; }
    [Id(5)] public long? TotalTokens { get; set; }
    [Id(6)] public long SessionCreatedCount { get; set; }
    [Id(7)] public int ProposalCount { get; set; }
    [Id(8)] public string QuavazoNetChange { get; set; } = string.Empty;
}
