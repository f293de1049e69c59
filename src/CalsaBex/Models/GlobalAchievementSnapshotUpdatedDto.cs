/*
 * Builds the lifetime (global) achievement snapshot: a total reward, one track per achievement
 * type, the latest milestone notification and the shared unlock context and behavior groups.
 * Tracks and behavior groups default to empty lists, so a fresh snapshot serializes empty arrays.
 * Every type is MessagePack-serialized with camelCase string keys. The constructor sets only the
 * versioned event type and Target, and callers fill the rest in an object initializer.
 */
using System.ComponentModel.DataAnnotations;
using MessagePack;
using KeyAttribute = MessagePack.KeyAttribute;

namespace CalsaBex.Models;

[MessagePackObject]
public class GlobalAchievementSnapshotUpdatedDto : SignalRDtoBase
{
    [Required]
    [Key("userId")]
    public required string UserId { get; set; }

    [Key("updatedAtUtc")]
    public DateTime? UpdatedAtUtc { get; set; }

    [Required]
    [Key("totalRewardEarned")]
    public required long TotalRewardEarned { get; set; }

    /// <summary>
    /// Starts empty; a caller that adds no tracks still sends an array rather than nil.
    /// </summary>
    [Key("tracks")]
    public List<GlobalAchievementTrackSignalRDto> Tracks { get; set; } = [];

    [Key("latestNotification")]
    public GlobalAchievementNotificationSignalRDto? LatestNotification { get; set; }

    [Key("latestUnlock")]
    public AchievementUnlockContextSignalRDto? LatestUnlock { get; set; }

    [Key("isStale")]
    public bool IsStale { get; set; }

    [Key("errorMessageKey")]
    public string? ErrorMessageKey { get; set; }

    [Key("productBehaviorGroups")]
    public List<AchievementProductBehaviorGroupSignalRDto> ProductBehaviorGroups { get; set; } = [];

    public GlobalAchievementSnapshotUpdatedDto()
    {
        Type = "global.achievement.snapshot.updated.v1";
        Target = null;
    }
}

/// <summary>
/// Lifetime progress for one achievement type. Counts and milestones use int, while raw progress,
/// unit size and remaining progress use long, so the raw values can exceed the int range that
/// milestone counts are held to. The descriptive keys default to empty strings rather than null.
/// </summary>
[MessagePackObject]
public class GlobalAchievementTrackSignalRDto
{
    [Required]
    [Key("achievementType")]
    public required string AchievementType { get; set; }

    [Required]
    [Key("lifetimeCount")]
    public required int LifetimeCount { get; set; }

    [Key("groupKey")]
    public string GroupKey { get; set; } = string.Empty;

    [Key("categoryKey")]
    public string CategoryKey { get; set; } = string.Empty;

    [Key("nameKey")]
    public string NameKey { get; set; } = string.Empty;

    [Key("sourceHintKey")]
    public string SourceHintKey { get; set; } = string.Empty;

    /// <summary>
    /// Both milestones are nullable and stay nil when the caller has none to report, while
    /// CurrentMilestoneFloor and ProgressInCurrentMilestone are required ints.
    /// </summary>
    [Key("lastCompletedMilestone")]
    public int? LastCompletedMilestone { get; set; }

    [Key("nextMilestone")]
    public int? NextMilestone { get; set; }

    [Required]
    [Key("currentMilestoneFloor")]
    public required int CurrentMilestoneFloor { get; set; }

    [Required]
    [Key("progressInCurrentMilestone")]
    public required int ProgressInCurrentMilestone { get; set; }

    /// <summary>
    /// Nullable, so a track that has no target to report can send nil rather than 0.
    /// </summary>
    [Key("progressTarget")]
    public int? ProgressTarget { get; set; }

    [Required]
    [Key("completedAllMilestones")]
    public required bool CompletedAllMilestones { get; set; }

    [Required]
    [Key("rewardPerMilestone")]
    public required long RewardPerMilestone { get; set; }

    [Required]
    [Key("totalRewardEarned")]
    public required long TotalRewardEarned { get; set; }

    [Key("lastRewardAmount")]
    public long? LastRewardAmount { get; set; }

    [Key("updatedAtUtc")]
    public DateTime? UpdatedAtUtc { get; set; }

    /// <summary>
    /// The three raw-progress fields are independent nullable longs; the shown code derives none of
    /// them from the others, and the caller must keep them consistent.
    /// </summary>
    [Key("rawProgressValue")]
    public long? RawProgressValue { get; set; }

    [Key("progressUnitSize")]
    public long? ProgressUnitSize { get; set; }

    [Key("remainingRawProgressToNextMilestone")]
    public long? RemainingRawProgressToNextMilestone { get; set; }

    [Key("completedAtUtc")]
    public DateTime? CompletedAtUtc { get; set; }

    /// <summary>
    /// Defaults to false when a caller omits it.
    /// </summary>
    [Key("isFirstExperience")]
    public bool IsFirstExperience { get; set; }
}

/// <summary>
/// Reports one completed lifetime milestone. Every field except the next milestone and the two
/// raw-progress values is required. NextMilestone stays nil when the caller sets none, for example
/// alongside CompletedAllMilestones being true.
/// </summary>
[MessagePackObject]
public class GlobalAchievementNotificationSignalRDto
{
    [Required]
    [Key("notificationId")]
    public required string NotificationId { get; set; }

    [Required]
    [Key("sourceKind")]
    public required string SourceKind { get; set; }

    [Required]
    [Key("achievementType")]
    public required string AchievementType { get; set; }

    [Required]
    [Key("lifetimeCount")]
    public required int LifetimeCount { get; set; }

    [Required]
    [Key("completedMilestone")]
    public required int CompletedMilestone { get; set; }

    [Required]
    [Key("rewardAmount")]
    public required long RewardAmount { get; set; }

    [Key("nextMilestone")]
    public int? NextMilestone { get; set; }

    [Required]
    [Key("completedAllMilestones")]
    public required bool CompletedAllMilestones { get; set; }

    [Required]
    [Key("occurredAtUtc")]
    public required DateTime OccurredAtUtc { get; set; }

    /// <summary>
    /// These mirror the track's raw-progress fields as nullable longs and are nil unless the caller
    /// copies them in.
    /// </summary>
    [Key("progressUnitSize")]
    public long? ProgressUnitSize { get; set; }

    [Key("remainingRawProgressToNextMilestone")]
    public long? RemainingRawProgressToNextMilestone { get; set; }
}
