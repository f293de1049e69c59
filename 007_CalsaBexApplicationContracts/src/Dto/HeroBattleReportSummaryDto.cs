using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class HeroBattleReportSummaryDto
{
    [Id(0)] public int TotalHeroCount { get; set; }
    [Id(1)] public int ActiveHeroCount { get; set; }
    [Id(2)] public int TotalBattleScore { get; set; }
    [Id(3)] public List<string> TotalToolCalls { get; set; } = [];
    [Id(4)] public long? TotalTokens { get; set; }
    [Id(5)] public long TotalDurationMs { get; set; }
    [Id(6)] public int InputTokens { get; set; }
    [Id(7)] public int CacheInputTokens { get; set; }
    [Id(8)] public int OutputTokens { get; set; }
    [Id(9)] public int CacheOutputTokens { get; set; }
    [Id(10)] public HeroBattleReportMvpDto Mvp { get; set; }
}
