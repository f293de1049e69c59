/*
 * Totals for a hero battle report: hero counts, score, tool calls, tokens and duration, with
 * tokens also split into input, cached input, output and cached output, plus the Mvp entry.
 */
using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class HeroBattleReportSummaryDto
{
    [Id(0)] public int TotalHeroCount { get; set; }
    [Id(1)] public int ActiveHeroCount { get; set; }
    [Id(2)] public int TotalBattleScore { get; set; }
    [Id(3)] public int TotalToolCalls { get; set; }
    [Id(4)] public long TotalTokens { get; set; }
    [Id(5)] public long TotalDurationMs { get; set; }
    [Id(6)] public long InputTokens { get; set; }
    [Id(7)] public long CacheInputTokens { get; set; }
    [Id(8)] public long OutputTokens { get; set; }
    [Id(9)] public long CacheOutputTokens { get; set; }
    /// <summary>
    /// Mvp has no initializer, so it is null on a new instance until it is assigned.
    /// </summary>
    [Id(10)] public HeroBattleReportMvpDto Mvp { get; set; }
}
