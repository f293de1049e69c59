/*
 * Defines two data contracts that Orleans and System.Text.Json can both serialize: Orleans through
 * GenerateSerializer and the Id attributes, JSON through the camelCase JsonPropertyName on each
 * member. The request carries an achievement type, a progress increment, an optional dedupe key
 * and a timestamp. The notification reports a completed milestone with counts, a reward and how
 * much progress remains. Neither type has behaviour beyond property defaults.
 */
using System.Text.Json.Serialization;
using Orleans;

namespace CalsaBex.Orleans;

/// <summary>
/// Orleans 内部使用的全局成就进度请求。
/// </summary>
[GenerateSerializer]
public sealed class GlobalAchievementProgressRequest
{
    /// <summary>
    /// Orleans matches members by Id, not by declaration order, and ProgressDelta uses Id 3
    /// although it is declared second, so moving lines is harmless while renumbering an Id changes
    /// the wire format.
    /// </summary>
    [Id(0)]
    [System.Text.Json.Serialization.JsonPropertyName("achievementType")]
    public string AchievementType { get; set; } = string.Empty;

    /// <summary>
    /// 进度增量（默认为 1）。
    /// </summary>
    [Id(3)]
    [System.Text.Json.Serialization.JsonPropertyName("progressDelta")]
    public int ProgressDelta { get; set; } = 1;

    /// <summary>
    /// 上游事件源去重键。
    /// </summary>
    [Id(1)]
    [System.Text.Json.Serialization.JsonPropertyName("sourceDedupeKey")]
    public string? SourceDedupeKey { get; set; }

    /// <summary>
    /// No default is set, so an unset timestamp stays default(DateTime), which is DateTime.MinValue
    /// with Kind Unspecified.
    /// </summary>
    [Id(2)]
    [System.Text.Json.Serialization.JsonPropertyName("occurredAtUtc")]
    public DateTime OccurredAtUtc { get; set; }
}

/// <summary>
/// Orleans 内部使用的全局成就解锁通知。
/// </summary>
[GenerateSerializer]
public sealed class GlobalAchievementNotification
{
    /// <summary>
    /// The empty-string default means an unset notification still serializes a non-null id.
    /// </summary>
    [Id(0)]
    [System.Text.Json.Serialization.JsonPropertyName("notificationId")]
    public string NotificationId { get; set; } = string.Empty;

    [Id(1)]
    [System.Text.Json.Serialization.JsonPropertyName("sourceKind")]
    public string SourceKind { get; set; } = string.Empty;

    [Id(2)]
    [System.Text.Json.Serialization.JsonPropertyName("achievementType")]
    public string AchievementType { get; set; } = string.Empty;

    [Id(3)]
    [System.Text.Json.Serialization.JsonPropertyName("lifetimeCount")]
    public int LifetimeCount { get; set; }

    [Id(4)]
    [System.Text.Json.Serialization.JsonPropertyName("completedMilestone")]
    public int CompletedMilestone { get; set; }

    /// <summary>
    /// This reward is a long, while the lifetime count and milestone fields are int.
    /// </summary>
    [Id(5)]
    [System.Text.Json.Serialization.JsonPropertyName("rewardAmount")]
    public long RewardAmount { get; set; }

    [Id(6)]
    [System.Text.Json.Serialization.JsonPropertyName("nextMilestone")]
    public int? NextMilestone { get; set; }

    [Id(7)]
    [System.Text.Json.Serialization.JsonPropertyName("completedAllMilestones")]
    public bool CompletedAllMilestones { get; set; }

    [Id(8)]
    [System.Text.Json.Serialization.JsonPropertyName("occurredAtUtc")]
    public DateTime OccurredAtUtc { get; set; }

    /// <summary>
    /// Both trailing fields are nullable longs and stay null unless a caller assigns them.
    /// </summary>
    [Id(9)]
    [System.Text.Json.Serialization.JsonPropertyName("progressUnitSize")]
    public long? ProgressUnitSize { get; set; }

    [Id(10)]
    [System.Text.Json.Serialization.JsonPropertyName("remainingRawProgressToNextMilestone")]
    public long? RemainingRawProgressToNextMilestone { get; set; }
}
