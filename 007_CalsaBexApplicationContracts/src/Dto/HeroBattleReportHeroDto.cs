using System;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class HeroBattleReportHeroDto
{
    [Id(0)] public string Status { get; set; } = string.Empty;
    [Id(1)] public int BattleScore { get; set; }
    [Id(2)] public int ExecutionCount { get; set; }
    [Id(3)] public int ToolCallCount { get; set; }
    [Id(4)] public long TotalTokens { get; set; }
    [Id(5)] public int TotalDurationMs { get; set; }
    [Id(6)] public string HeroId { get; set; } = string.Empty;
    [Id(7)] public string HeroName { get; set; } = string.Empty;
    [Id(8)] public string HeroIcon { get; set; } = string.Empty;
    [Id(9)] public string ExecutorType { get; set; } = string.Empty;
    [Id(10)] public int Rank { get; set; }
    [Id(11)] public string Grade { get; set; } = string.Empty;
    [Id(12)] public string Model { get; set; } = string.Empty;
    [Id(13)] public string Description { get; set; } = string.Empty;
    [Id(14)] public long InputTokens { get; set; }
    [Id(15)] public long CacheInputTokens { get; set; }
    [Id(16)] public long OutputTokens { get; set; }
    [Id(17)] public long CacheOutputTokens { get; set; }
    [Id(18)] public DateTime? LastCompletedAtUtc { get; set; }
    [Id(19)] public int CurrentLevel { get; set; }
    [Id(20)] public string TotalExperience { get; set; } = string.Empty;
    [Id(21)] public string CurrentLevelStartExperience { get; set; } = string.Empty;
    [Id(22)] public string NextLevelExperience { get; set; } = string.Empty;
    [Id(23)] public int ExperienceProgressPercent { get; set; }
    [Id(24)] public int RemainingExperienceToNextLevel { get; set; }
    [Id(25)] public string ExperienceGainedToday { get; set; } = string.Empty;
    [Id(26)] public string DidLevelUpToday { get; set; } = string.Empty;
    [Id(27)] public string LevelsGainedToday { get; set; } = string.Empty;
    [Id(28)] public int PreviousLevel { get; set; }
}
