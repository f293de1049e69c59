/*
 * Orleans data contracts for daily and global achievements. A snapshot holds per-achievement
 * buckets with their reward ladders, an online-growth summary, the latest notification and unlock,
 * and product behaviour groups. Two request types carry incoming events with their metadata JSON,
 * and AchievementEventActions normalizes action names and says which are supported or forwarded to
 * a global handler. Each serialized member is identified by its Id, so existing Ids must keep
 * their numbers and new members take the next unused one.
 */
using Orleans;

namespace CalsaBex.Orleans;

/// <summary>
/// One achievement's state inside a snapshot. Strings default to empty, GoalType defaults to
/// "checkpoint", and the list members start as empty lists, so a freshly constructed bucket has no
/// null collections.
/// </summary>
[GenerateSerializer, Alias("CalsaBex.Orleans.DailyAchievementBucket")]
public sealed class DailyAchievementBucket
{
    [Id(0)] public string AchievementType { get; set; } = string.Empty;
    [Id(1)] public int Progress { get; set; }
    [Id(2)] public int Target { get; set; }
    [Id(3)] public bool IsCompleted { get; set; }
    /// <summary>
    /// Nullable, unlike CompletionRewardAmount, so "no next reward" can be told apart from a reward
    /// of zero. LastRewardAmount and UpdatedAtUtc follow the same pattern.
    /// </summary>
    [Id(4)] public long? NextRewardAmount { get; set; }
    [Id(5)] public long CompletionRewardAmount { get; set; }
    [Id(6)] public long TotalRewardEarned { get; set; }
    [Id(7)] public long? LastRewardAmount { get; set; }
    [Id(8)] public DateTime? UpdatedAtUtc { get; set; }
    [Id(9)] public string CanonicalKey { get; set; } = string.Empty;
    [Id(10)] public string GroupKey { get; set; } = string.Empty;
    [Id(11)] public int GroupOrder { get; set; }
    [Id(12)] public int SortOrder { get; set; }
    [Id(13)] public string GoalType { get; set; } = "checkpoint";
    [Id(14)] public string NameKey { get; set; } = string.Empty;
    /// <summary>
    /// CompletedStepCount and TotalStepCount are plain counts, kept separate from ClaimedThresholds
    /// and RewardLadder rather than derived from them here.
    /// </summary>
    [Id(15)] public int CompletedStepCount { get; set; }
    [Id(16)] public int TotalStepCount { get; set; }
    [Id(17)] public List<int> ClaimedThresholds { get; set; } = [];
    [Id(18)] public int? CurrentThreshold { get; set; }
    [Id(19)] public int? NextThreshold { get; set; }
    [Id(20)] public List<DailyAchievementRewardStep> RewardLadder { get; set; } = [];
    [Id(21)] public List<string> LegacyAliases { get; set; } = [];
    [Id(22)] public string CategoryKey { get; set; } = string.Empty;
    [Id(23)] public string SourceHintKey { get; set; } = string.Empty;
    [Id(24)] public bool IsBadgeOnly { get; set; }
    [Id(25)] public string? CompletionContext { get; set; }
    /// <summary>
    /// IsStale and ErrorMessageKey also appear on DailyAchievementSnapshot, so staleness can be
    /// marked per bucket or for the whole snapshot.
    /// </summary>
    [Id(26)] public bool IsStale { get; set; }
    [Id(27)] public string? ErrorMessageKey { get; set; }
}

/// <summary>
/// One rung of a bucket's RewardLadder, pairing a threshold with the reward amount tied to it.
/// </summary>
[GenerateSerializer, Alias("CalsaBex.Orleans.DailyAchievementRewardStep")]
public sealed class DailyAchievementRewardStep
{
    [Id(0)] public int Threshold { get; set; }
    [Id(1)] public long RewardAmount { get; set; }
}

/// <summary>
/// State starts as "empty". The next milestone and next reward are nullable, so they can be absent,
/// while the minutes, earned and cap values default to zero.
/// </summary>
[GenerateSerializer, Alias("CalsaBex.Orleans.DailyAchievementOnlineGrowthSummary")]
public sealed class DailyAchievementOnlineGrowthSummary
{
    [Id(0)] public string State { get; set; } = "empty";
    [Id(1)] public string? Status { get; set; }
    [Id(2)] public int OnlineMinutesToday { get; set; }
    [Id(3)] public long EarnedToday { get; set; }
    [Id(4)] public long DailyCap { get; set; }
    [Id(5)] public int CurrentMilestoneMinutes { get; set; }
    [Id(6)] public int? NextMilestoneMinutes { get; set; }
    [Id(7)] public long? NextRewardAmount { get; set; }
    [Id(8)] public DateTime? LastHeartbeatAtUtc { get; set; }
    [Id(9)] public string TodayKeyUtc { get; set; } = string.Empty;
}

/// <summary>
/// Describes one progress change. Before/after pairs for progress and completed steps let a
/// receiver compute the change without a prior state. SourceKind defaults to "proposal", and the
/// online-growth and definition fields are nullable so a notification can leave them unset.
/// </summary>
[GenerateSerializer, Alias("CalsaBex.Orleans.DailyAchievementNotification")]
public sealed class DailyAchievementNotification
{
    [Id(0)] public string NotificationId { get; set; } = string.Empty;
    [Id(1)] public string SourceKind { get; set; } = "proposal";
    [Id(2)] public string? AchievementType { get; set; }
    [Id(3)] public int ProgressBefore { get; set; }
    [Id(4)] public int ProgressAfter { get; set; }
    [Id(5)] public int Target { get; set; }
    [Id(6)] public int ProgressIncrement { get; set; }
    [Id(7)] public long RewardAmount { get; set; }
    [Id(8)] public bool IsCompleted { get; set; }
    [Id(9)] public DateTime OccurredAtUtc { get; set; }
    [Id(10)] public string? OnlineGrowthState { get; set; }
    [Id(11)] public string? OnlineGrowthStatus { get; set; }
    [Id(12)] public int? OnlineMinutesToday { get; set; }
    [Id(13)] public long? NextRewardAmount { get; set; }
    [Id(14)] public string? CanonicalKey { get; set; }
    [Id(15)] public string? GroupKey { get; set; }
    [Id(16)] public string? GoalType { get; set; }
    [Id(17)] public int? ThresholdReached { get; set; }
    [Id(18)] public int? NextThreshold { get; set; }
    [Id(19)] public int CompletedStepCountBefore { get; set; }
    [Id(20)] public int CompletedStepCountAfter { get; set; }
    [Id(21)] public int TotalStepCount { get; set; }
}

[GenerateSerializer, Alias("CalsaBex.Orleans.DailyAchievementSnapshot")]
public sealed class DailyAchievementSnapshot
{
    /// <summary>
    /// Defaults to the same single-user id as AchievementEventRequest.ViewerId.
    /// </summary>
    [Id(0)] public string UserId { get; set; } = "__global_single_user__";
    [Id(1)] public string CycleKey { get; set; } = string.Empty;
    [Id(2)] public DateTime? CycleStartedAtUtc { get; set; }
    [Id(3)] public DateTime? LastSeenAtUtc { get; set; }
    [Id(4)] public DateTime? NextRefreshAtUtc { get; set; }
    [Id(5)] public DateTime? UpdatedAtUtc { get; set; }
    [Id(6)] public int TotalProgress { get; set; }
    [Id(7)] public int TotalTarget { get; set; }
    [Id(8)] public List<DailyAchievementBucket> Achievements { get; set; } = [];
    /// <summary>
    /// Initialized with new(), so a fresh snapshot always has a summary in the "empty" state
    /// instead of null.
    /// </summary>
    [Id(9)] public DailyAchievementOnlineGrowthSummary OnlineGrowth { get; set; } = new();
    [Id(10)] public DailyAchievementNotification? LatestNotification { get; set; }
    [Id(11)] public List<AchievementProductBehaviorGroup> ProductBehaviorGroups { get; set; } = [];
    [Id(12)] public AchievementUnlockContext? LatestUnlock { get; set; }
    [Id(13)] public bool IsStale { get; set; }
    [Id(14)] public string? ErrorMessageKey { get; set; }
}

/// <summary>
/// Groups achievement keys under one group and category, with GroupOrder for sorting the groups.
/// </summary>
[GenerateSerializer, Alias("CalsaBex.Orleans.AchievementProductBehaviorGroup")]
public sealed class AchievementProductBehaviorGroup
{
    [Id(0)] public string GroupKey { get; set; } = string.Empty;
    [Id(1)] public string CategoryKey { get; set; } = string.Empty;
    [Id(2)] public int GroupOrder { get; set; }
    [Id(3)] public List<string> AchievementKeys { get; set; } = [];
}

/// <summary>
/// Threshold and Milestone are both nullable, so an unlock can name either one, both, or neither.
/// </summary>
[GenerateSerializer, Alias("CalsaBex.Orleans.AchievementUnlockContext")]
public sealed class AchievementUnlockContext
{
    [Id(0)] public string NotificationId { get; set; } = string.Empty;
    [Id(1)] public string AchievementType { get; set; } = string.Empty;
    [Id(2)] public string GroupKey { get; set; } = string.Empty;
    [Id(3)] public string CategoryKey { get; set; } = string.Empty;
    [Id(4)] public int? Threshold { get; set; }
    [Id(5)] public int? Milestone { get; set; }
    [Id(6)] public long RewardAmount { get; set; }
    [Id(7)] public DateTime OccurredAtUtc { get; set; }
}

[GenerateSerializer, Alias("CalsaBex.Orleans.DailyAchievementTimelineEventRequest")]
public sealed class DailyAchievementTimelineEventRequest
{
    [Id(0)] public string Code { get; set; } = string.Empty;
    [Id(1)] public string SourceEventId { get; set; } = string.Empty;
    [Id(2)] public string SourceDedupeKey { get; set; } = string.Empty;
    [Id(3)] public DateTime OccurredAtUtc { get; set; }
    /// <summary>
    /// Defaults to "{}", an empty object, which AchievementEventMetadata.IsMonoSpecs reads as not
    /// flagged.
    /// </summary>
    [Id(4)] public string MetadataJson { get; set; } = "{}";
    [Id(5)] public string? SourceSessionId { get; set; }
}

[GenerateSerializer, Alias("CalsaBex.Orleans.AchievementEventRequest")]
public sealed class AchievementEventRequest
{
    [Id(0)] public string ViewerId { get; set; } = "__global_single_user__";
    [Id(1)] public string SourceAction { get; set; } = string.Empty;
    [Id(2)] public DateTime OccurredAtUtc { get; set; }
    [Id(3)] public string SourceDedupeKey { get; set; } = string.Empty;
    [Id(4)] public string? ProjectId { get; set; }
    [Id(5)] public string? RepositoryId { get; set; }
    [Id(6)] public string? SessionId { get; set; }
    [Id(7)] public string MetadataJson { get; set; } = "{}";
}

/// <summary>
/// Not serialized. It only holds the action name constants and helpers for checking incoming
/// SourceAction values.
/// </summary>
public static class AchievementEventActions
{
    public const string SessionAdvanced = "session.advanced";
    public const string MonoSpecProposalAdvanced = "monospec.proposal.advanced";
    public const string StandardWordingUsed = "standard-wording.used";
    public const string ReviewSubmitted = "review.submitted";
    public const string MonoSpecDetected = "monospec.detected";
    public const string MonoSpecProposalArchived = "monospec.proposal.archived";
    public const string MonoSpecArchiveAutoCommitted = "monospec.archive-auto-committed";
    public const string GitTabOpened = "git-tab.opened";
    public const string GitAiCommitGenerated = "git.ai-commit.generated";
    public const string ProjectCreated = "project.created";
    public const string TurboEngineDlcDetected = "turbo-engine.dlc.detected";
    public const string DesktopMsStoreSponsorDetected = "desktop.msstore-sponsor.detected";

    /// <summary>
    /// Uses an ordinal comparer, so lookups are exact. Every constant is lowercase, which is why
    /// callers go through Normalize before checking membership.
    /// </summary>
    public static readonly IReadOnlySet<string> All = new HashSet<string>(StringComparer.Ordinal)
    {
        SessionAdvanced,
        MonoSpecProposalAdvanced,
        StandardWordingUsed,
        ReviewSubmitted,
        MonoSpecDetected,
        MonoSpecProposalArchived,
        MonoSpecArchiveAutoCommitted,
        GitTabOpened,
        GitAiCommitGenerated,
        ProjectCreated,
        TurboEngineDlcDetected,
        DesktopMsStoreSponsorDetected
    };

    /// <summary>
    /// Seven of the twelve actions. SessionAdvanced, MonoSpecProposalAdvanced, StandardWordingUsed,
    /// TurboEngineDlcDetected and DesktopMsStoreSponsorDetected are not included.
    /// </summary>
    public static readonly IReadOnlySet<string> ForwardedToGlobal = new HashSet<string>(StringComparer.Ordinal)
    {
        GitTabOpened,
        GitAiCommitGenerated,
        ReviewSubmitted,
        ProjectCreated,
        MonoSpecDetected,
        MonoSpecProposalArchived,
        MonoSpecArchiveAutoCommitted
    };

    /// <summary>
    /// Null becomes an empty string rather than null, unlike DailyAchievementKinds.Normalize.
    /// Otherwise the value is trimmed and lowercased with invariant rules, e.g. " Git-Tab.Opened "
    /// becomes "git-tab.opened".
    /// </summary>
    public static string Normalize(string? value)
    {
        return value?.Trim().ToLowerInvariant() ?? string.Empty;
    }

    public static bool IsSupported(string? value)
    {
        var normalized = Normalize(value);
        // The length check rejects blank input before the set lookup, so null, empty or
        // whitespace-only values are never supported.
        return normalized.Length > 0 && All.Contains(normalized);
    }

    public static bool HasGlobalHandler(string? value)
    {
        var normalized = Normalize(value);
        // True only for normalized names in ForwardedToGlobal, so a supported action such as
        // "session.advanced" still gives false here.
        return normalized.Length > 0 && ForwardedToGlobal.Contains(normalized);
    }
}
