/*
 * Describes one daily achievement progress event as an Orleans-serializable message: progress
 * before and after against a target, reward amounts, completion state, timing, and optional
 * online-growth and threshold details.
 */
namespace CalsaBex.Orleans;

using global::Orleans;

/// <summary>
/// The alias fixes the type name Orleans writes into payloads, so renaming the class does not
/// change how it is identified.
/// </summary>
[GenerateSerializer]
[Alias("DailyAchievementNotification")]
public sealed class DailyAchievementNotification
{
    /// <summary>
    /// Each Id tag identifies a field on the wire, so reusing or renumbering one would misread
    /// payloads written with the old numbering.
    /// </summary>
    [Id(0)]
    public string NotificationId { get; set; } = string.Empty;

    [Id(1)]
    public string SourceKind { get; set; } = string.Empty;

    [Id(2)]
    public string AchievementType { get; set; } = string.Empty;

    [Id(3)]
    public int ProgressBefore { get; set; }

    [Id(4)]
    public int ProgressAfter { get; set; }

    [Id(5)]
    public int Target { get; set; }

    [Id(6)]
    public int ProgressIncrement { get; set; }

    [Id(7)]
    public long RewardAmount { get; set; }

    [Id(8)]
    public bool IsCompleted { get; set; }

    [Id(9)]
    public DateTime OccurredAtUtc { get; set; }

    [Id(10)]
    public string? OnlineGrowthState { get; set; }

    [Id(11)]
    public string? OnlineGrowthStatus { get; set; }

    [Id(12)]
    public int? OnlineMinutesToday { get; set; }

    [Id(13)]
    public long? NextRewardAmount { get; set; }

    [Id(14)]
    public string CanonicalKey { get; set; } = string.Empty;

    [Id(15)]
    public string GroupKey { get; set; } = string.Empty;

    [Id(16)]
    public string? GoalType { get; set; }

    [Id(17)]
    public int? ThresholdReached { get; set; }

    [Id(18)]
    public int? NextThreshold { get; set; }

    [Id(19)]
    public int CompletedStepCountBefore { get; set; }

    [Id(20)]
    public int CompletedStepCountAfter { get; set; }

    [Id(21)]
    public int TotalStepCount { get; set; }
}
