/*
 * Builds the daily achievement snapshot payload and its nested MessagePack types: per-achievement
 * items, each with a reward ladder, plus the latest notification, the latest unlock, online growth
 * progress and product behavior groups. The unlock-context and behavior-group types are also
 * embedded by the global achievement snapshot. Collections default to empty lists and OnlineGrowth
 * defaults to a fresh instance, so a snapshot built without them still serializes empty arrays and
 * an object instead of nil. Callers fill the required members in an object initializer; the
 * constructor only sets the versioned event type and clears Target.
 */
using System.ComponentModel.DataAnnotations;
using MessagePack;
using KeyAttribute = MessagePack.KeyAttribute;

namespace CalsaBex.Models;

[MessagePackObject]
public class DailyAchievementSnapshotUpdatedDto : SignalRDtoBase
{
    [Required]
    [Key("userId")]
    public required string UserId { get; set; }

    [Required]
    [Key("cycleKey")]
    public required string CycleKey { get; set; }

    [Key("cycleStartedAtUtc")]
    public DateTime? CycleStartedAtUtc { get; set; }

    [Key("lastSeenAtUtc")]
    public DateTime? LastSeenAtUtc { get; set; }

    [Key("nextRefreshAtUtc")]
    public DateTime? NextRefreshAtUtc { get; set; }

    [Key("updatedAtUtc")]
    public DateTime? UpdatedAtUtc { get; set; }

    [Required]
    [Key("totalProgress")]
    public required int TotalProgress { get; set; }

    [Required]
    [Key("totalTarget")]
    public required int TotalTarget { get; set; }

    /// <summary>
    /// Starts as an empty list, so readers need no null check unless a caller explicitly assigns
    /// null.
    /// </summary>
    [Key("achievements")]
    public List<DailyAchievementItemSignalRDto> Achievements { get; set; } = [];

    [Key("latestNotification")]
    public DailyAchievementNotificationSignalRDto? LatestNotification { get; set; }

    [Key("latestUnlock")]
    public AchievementUnlockContextSignalRDto? LatestUnlock { get; set; }

    [Key("isStale")]
    public bool IsStale { get; set; }

    [Key("errorMessageKey")]
    public string? ErrorMessageKey { get; set; }

    /// <summary>
    /// Defaults to a new instance whose State is an empty string, which fails [Required] validation
    /// until a caller sets it; see the State property below.
    /// </summary>
    [Key("onlineGrowth")]
    public DailyAchievementOnlineGrowthSignalRDto OnlineGrowth { get; set; } = new();

    [Key("productBehaviorGroups")]
    public List<AchievementProductBehaviorGroupSignalRDto> ProductBehaviorGroups { get; set; } = [];

    /// <summary>
    /// Type is a versioned event name; changing it changes the event identity that is serialized
    /// with every snapshot.
    /// </summary>
    public DailyAchievementSnapshotUpdatedDto()
    {
        Type = "daily.achievement.snapshot.updated.v1";
        Target = null;
    }
}

/// <summary>
/// One achievement entry inside a daily snapshot. Identity, grouping, ordering, progress, target
/// and reward totals are required. Next and last reward amounts, timestamps and thresholds are
/// nullable, so an absent value is sent as nil rather than as a misleading 0.
/// </summary>
[MessagePackObject]
public class DailyAchievementItemSignalRDto
{
    [Required]
    [Key("achievementType")]
    public required string AchievementType { get; set; }

    [Required]
    [Key("canonicalKey")]
    public required string CanonicalKey { get; set; }

    [Required]
    [Key("groupKey")]
    public required string GroupKey { get; set; }

    [Required]
    [Key("groupOrder")]
    public required int GroupOrder { get; set; }

    [Required]
    [Key("sortOrder")]
    public required int SortOrder { get; set; }

    [Required]
    [Key("goalType")]
    public required string GoalType { get; set; }

    [Required]
    [Key("nameKey")]
    public required string NameKey { get; set; }

    [Required]
    [Key("progress")]
    public required int Progress { get; set; }

    [Required]
    [Key("target")]
    public required int Target { get; set; }

    [Required]
    [Key("isCompleted")]
    public required bool IsCompleted { get; set; }

    [Key("nextRewardAmount")]
    public long? NextRewardAmount { get; set; }

    [Required]
    [Key("completionRewardAmount")]
    public required long CompletionRewardAmount { get; set; }

    [Required]
    [Key("totalRewardEarned")]
    public required long TotalRewardEarned { get; set; }

    [Key("lastRewardAmount")]
    public long? LastRewardAmount { get; set; }

    [Key("updatedAtUtc")]
    public DateTime? UpdatedAtUtc { get; set; }

    [Required]
    [Key("completedStepCount")]
    public required int CompletedStepCount { get; set; }

    [Required]
    [Key("totalStepCount")]
    public required int TotalStepCount { get; set; }

    [Key("currentThreshold")]
    public int? CurrentThreshold { get; set; }

    [Key("nextThreshold")]
    public int? NextThreshold { get; set; }

    /// <summary>
    /// Plain bools default to false when a caller omits them, so false on the wire cannot be told
    /// apart from an unset flag.
    /// </summary>
    [Key("isBadgeOnly")]
    public bool IsBadgeOnly { get; set; }

    [Key("completionContext")]
    public string? CompletionContext { get; set; }

    [Key("isStale")]
    public bool IsStale { get; set; }

    [Key("errorMessageKey")]
    public string? ErrorMessageKey { get; set; }

    /// <summary>
    /// Both keys default to an empty string rather than null, so an unset category or hint
    /// serializes as "".
    /// </summary>
    [Key("categoryKey")]
    public string CategoryKey { get; set; } = string.Empty;

    [Key("sourceHintKey")]
    public string SourceHintKey { get; set; } = string.Empty;

    /// <summary>
    /// Holds thresholds as plain ints in whatever order the caller adds them; nothing here sorts
    /// them or removes duplicates.
    /// </summary>
    [Key("claimedThresholds")]
    public List<int> ClaimedThresholds { get; set; } = [];

    /// <summary>
    /// Each rung pairs an int threshold with a long reward amount; the ladder's order is kept
    /// exactly as supplied.
    /// </summary>
    [Key("rewardLadder")]
    public List<DailyAchievementRewardStepSignalRDto> RewardLadder { get; set; } = [];

    [Key("legacyAliases")]
    public List<string> LegacyAliases { get; set; } = [];
}

/// <summary>
/// State carries [Required] but not the required modifier and defaults to an empty string.
/// RequiredAttribute rejects empty strings by default, so validation fails until State holds
/// non-empty text. The non-nullable counters and amounts default to 0.
/// </summary>
[MessagePackObject]
public class DailyAchievementOnlineGrowthSignalRDto
{
    [Required]
    [Key("state")]
    public string State { get; set; } = string.Empty;

    [Key("status")]
    public string? Status { get; set; }

    [Key("onlineMinutesToday")]
    public int OnlineMinutesToday { get; set; }

    [Key("earnedToday")]
    public long EarnedToday { get; set; }

    [Key("dailyCap")]
    public long DailyCap { get; set; }

    [Key("currentMilestoneMinutes")]
    public int CurrentMilestoneMinutes { get; set; }

    /// <summary>
    /// Nullable, unlike CurrentMilestoneMinutes, so an absent next milestone is sent as nil instead
    /// of 0.
    /// </summary>
    [Key("nextMilestoneMinutes")]
    public int? NextMilestoneMinutes { get; set; }

    [Key("nextRewardAmount")]
    public long? NextRewardAmount { get; set; }

    [Key("lastHeartbeatAtUtc")]
    public DateTime? LastHeartbeatAtUtc { get; set; }

    [Key("todayKeyUtc")]
    public string TodayKeyUtc { get; set; } = string.Empty;
}

/// <summary>
/// Describes the most recent daily progress event. Only the id, source kind and time are required.
/// The before/after counters are plain ints that default to 0 when omitted, while the online-growth
/// and threshold fields are nullable and stay nil unless the caller sets them.
/// </summary>
[MessagePackObject]
public class DailyAchievementNotificationSignalRDto
{
    [Required]
    [Key("notificationId")]
    public required string NotificationId { get; set; }

    [Required]
    [Key("sourceKind")]
    public required string SourceKind { get; set; }

    [Key("achievementType")]
    public string? AchievementType { get; set; }

    [Key("canonicalKey")]
    public string? CanonicalKey { get; set; }

    [Key("groupKey")]
    public string? GroupKey { get; set; }

    [Key("goalType")]
    public string? GoalType { get; set; }

    [Key("progressBefore")]
    public int ProgressBefore { get; set; }

    [Key("progressAfter")]
    public int ProgressAfter { get; set; }

    [Key("target")]
    public int Target { get; set; }

    [Key("progressIncrement")]
    public int ProgressIncrement { get; set; }

    [Key("rewardAmount")]
    public long RewardAmount { get; set; }

    [Key("isCompleted")]
    public bool IsCompleted { get; set; }

    [Required]
    [Key("occurredAtUtc")]
    public required DateTime OccurredAtUtc { get; set; }

    [Key("onlineGrowthState")]
    public string? OnlineGrowthState { get; set; }

    [Key("onlineGrowthStatus")]
    public string? OnlineGrowthStatus { get; set; }

    [Key("onlineMinutesToday")]
    public int? OnlineMinutesToday { get; set; }

    [Key("nextRewardAmount")]
    public long? NextRewardAmount { get; set; }

    [Key("thresholdReached")]
    public int? ThresholdReached { get; set; }

    [Key("nextThreshold")]
    public int? NextThreshold { get; set; }

    [Key("completedStepCountBefore")]
    public int CompletedStepCountBefore { get; set; }

    [Key("completedStepCountAfter")]
    public int CompletedStepCountAfter { get; set; }

    [Key("totalStepCount")]
    public int TotalStepCount { get; set; }
}

/// <summary>
/// One rung of a reward ladder: both values must be set by the caller, and the reward uses long
/// while the threshold uses int.
/// </summary>
[MessagePackObject]
public class DailyAchievementRewardStepSignalRDto
{
    [Required]
    [Key("threshold")]
    public required int Threshold { get; set; }

    [Required]
    [Key("rewardAmount")]
    public required long RewardAmount { get; set; }
}

/// <summary>
/// Groups achievements under a group and category key; AchievementKeys starts empty and keeps the
/// caller's order.
/// </summary>
[MessagePackObject]
public class AchievementProductBehaviorGroupSignalRDto
{
    [Required]
    [Key("groupKey")]
    public required string GroupKey { get; set; }

    [Required]
    [Key("categoryKey")]
    public required string CategoryKey { get; set; }

    [Required]
    [Key("groupOrder")]
    public required int GroupOrder { get; set; }

    [Key("achievementKeys")]
    public List<string> AchievementKeys { get; set; } = [];
}

/// <summary>
/// Shared by the daily and global snapshots. Threshold and Milestone are both optional, so a caller
/// may set either one, both or neither; the reward and time are always required.
/// </summary>
[MessagePackObject]
public class AchievementUnlockContextSignalRDto
{
    [Required]
    [Key("notificationId")]
    public required string NotificationId { get; set; }

    [Required]
    [Key("achievementType")]
    public required string AchievementType { get; set; }

    [Required]
    [Key("groupKey")]
    public required string GroupKey { get; set; }

    [Required]
    [Key("categoryKey")]
    public required string CategoryKey { get; set; }

    [Key("threshold")]
    public int? Threshold { get; set; }

    [Key("milestone")]
    public int? Milestone { get; set; }

    [Required]
    [Key("rewardAmount")]
    public required long RewardAmount { get; set; }

    [Required]
    [Key("occurredAtUtc")]
    public required DateTime OccurredAtUtc { get; set; }
}
