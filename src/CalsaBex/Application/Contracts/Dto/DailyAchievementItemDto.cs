/*
 * Describes one daily achievement for serialization: identity and grouping keys, progress toward a
 * target, completion, reward amounts, and a reward ladder of threshold steps with the thresholds
 * already claimed. Each [Id] number keys its field in the serialized form, so changing an existing
 * number breaks reading data written before the change.
 */
using System;
using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class DailyAchievementItemDto
{
    [Id(0)] public string AchievementType { get; set; } = string.Empty;
    [Id(1)] public string CanonicalKey { get; set; } = string.Empty;
    [Id(2)] public string GroupKey { get; set; } = string.Empty;
    [Id(3)] public int GroupOrder { get; set; }
    [Id(4)] public int SortOrder { get; set; }
    [Id(5)] public string GoalType { get; set; } = string.Empty;
    [Id(6)] public string NameKey { get; set; } = string.Empty;
    [Id(7)] public int Progress { get; set; }
    [Id(8)] public int Target { get; set; }
    [Id(9)] public bool IsCompleted { get; set; }
    [Id(10)] public long CompletionRewardAmount { get; set; }
    [Id(11)] public long TotalRewardEarned { get; set; }
    [Id(12)] public DateTime? UpdatedAtUtc { get; set; }
    [Id(13)] public int CompletedStepCount { get; set; }
    [Id(14)] public int TotalStepCount { get; set; }
    [Id(15)] public string CategoryKey { get; set; } = string.Empty;
    [Id(16)] public string SourceHintKey { get; set; } = string.Empty;
    [Id(17)] public bool IsBadgeOnly { get; set; }
    [Id(18)] public bool IsStale { get; set; }
    /// <summary>
    /// Nullable, so a missing next reward is distinct from a reward of zero.
    /// </summary>
    [Id(19)] public long? NextRewardAmount { get; set; }
    [Id(20)] public long? LastRewardAmount { get; set; }
    /// <summary>
    /// Holds the threshold values already claimed; starts as an empty list rather than null.
    /// </summary>
    [Id(21)] public List<int> ClaimedThresholds { get; set; } = [];
    /// <summary>
    /// Nullable like NextThreshold, so an absent threshold differs from threshold zero.
    /// </summary>
    [Id(22)] public int? CurrentThreshold { get; set; }
    [Id(23)] public int? NextThreshold { get; set; }
    /// <summary>
    /// Each step pairs a threshold with the reward it pays; starts empty.
    /// </summary>
    [Id(24)] public List<DailyAchievementRewardStepDto> RewardLadder { get; set; } = [];
    [Id(25)] public List<string> LegacyAliases { get; set; } = [];
    [Id(26)] public string? CompletionContext { get; set; }
    [Id(27)] public string? ErrorMessageKey { get; set; }
}
