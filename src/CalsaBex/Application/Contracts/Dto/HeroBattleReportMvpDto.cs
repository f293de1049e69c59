/*
 * A hero singled out as MVP. It has the same identity, rank, score, grade, totals and level fields
 * as a hero row, but no status, description, token split or last completion time.
 */
using CalsaBex.Models;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class HeroBattleReportMvpDto
{
    /// <summary>
    /// Field Ids follow this class's own order, not HeroBattleReportHeroDto's. HeroId is Id 0 here
    /// and Id 6 there.
    /// </summary>
    [Id(0)] public string HeroId { get; set; } = string.Empty;
    [Id(1)] public string HeroName { get; set; } = string.Empty;
    [Id(2)] public string? HeroIcon { get; set; }
    [Id(3)] public string ExecutorType { get; set; } = string.Empty;
    [Id(4)] public string? Model { get; set; }
    [Id(5)] public int Rank { get; set; }
    [Id(6)] public int BattleScore { get; set; }
    [Id(7)] public string Grade { get; set; } = string.Empty;
    [Id(8)] public int ExecutionCount { get; set; }
    [Id(9)] public int ToolCallCount { get; set; }
    [Id(10)] public long TotalTokens { get; set; }
    [Id(11)] public long TotalDurationMs { get; set; }
    [Id(12)] public int CurrentLevel { get; set; }
    [Id(13)] public long TotalExperience { get; set; }
    [Id(14)] public long CurrentLevelStartExperience { get; set; }
    [Id(15)] public long NextLevelExperience { get; set; }
    [Id(16)] public double ExperienceProgressPercent { get; set; }
    [Id(17)] public long RemainingExperienceToNextLevel { get; set; }
    [Id(18)] public int ExperienceGainedToday { get; set; }
    [Id(19)] public bool DidLevelUpToday { get; set; }
    [Id(20)] public int LevelsGainedToday { get; set; }
    [Id(21)] public int PreviousLevel { get; set; }
}
