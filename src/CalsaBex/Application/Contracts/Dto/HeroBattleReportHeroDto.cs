/*
 * One hero's row in the report: status, score, rank and grade, and totals for executions, tool
 * calls, tokens and duration. Tokens are split into input, cached input, output and cached output.
 * The row also holds identity and model, and level and experience progress for the day.
 */
using System;
using CalsaBex.Models;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class HeroBattleReportHeroDto
{
    [Id(0)] public string Status { get; set; } = string.Empty;
    [Id(1)] public int BattleScore { get; set; }
    [Id(2)] public int ExecutionCount { get; set; }
    [Id(3)] public int ToolCallCount { get; set; }
    [Id(4)] public long TotalTokens { get; set; }
    [Id(5)] public long TotalDurationMs { get; set; }
    /// <summary>
    /// HeroId is a string here, whereas HeroAvatarAssignmentDto holds it as a Guid.
    /// </summary>
    [Id(6)] public string HeroId { get; set; } = string.Empty;
    [Id(7)] public string HeroName { get; set; } = string.Empty;
    [Id(8)] public string? HeroIcon { get; set; }
    [Id(9)] public string ExecutorType { get; set; } = string.Empty;
    [Id(10)] public int Rank { get; set; }
    [Id(11)] public string Grade { get; set; } = string.Empty;
    [Id(12)] public string? Model { get; set; }
    [Id(13)] public string? Description { get; set; }
    [Id(14)] public long InputTokens { get; set; }
    [Id(15)] public long CacheInputTokens { get; set; }
    [Id(16)] public long OutputTokens { get; set; }
    [Id(17)] public long CacheOutputTokens { get; set; }
    [Id(18)] public DateTime? LastCompletedAtUtc { get; set; }
    [Id(19)] public int CurrentLevel { get; set; }
    [Id(20)] public long TotalExperience { get; set; }
    /// <summary>
    /// These are level bounds expressed as experience totals. The progress percent and remaining
    /// experience next to them are carried as given and not computed in this class.
    /// </summary>
    [Id(21)] public long CurrentLevelStartExperience { get; set; }
    [Id(22)] public long NextLevelExperience { get; set; }
    [Id(23)] public double ExperienceProgressPercent { get; set; }
    [Id(24)] public long RemainingExperienceToNextLevel { get; set; }
    [Id(25)] public int ExperienceGainedToday { get; set; }
    [Id(26)] public bool DidLevelUpToday { get; set; }
    [Id(27)] public int LevelsGainedToday { get; set; }
    [Id(28)] public int PreviousLevel { get; set; }
}
