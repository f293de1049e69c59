using Orleans;

namespace CalsaBex.Orleans;

/// <summary>
/// GenerateSerializer with Alias makes these member values part of the wire format, so reordering
/// or inserting members changes the values existing peers expect.
/// </summary>
[GenerateSerializer]
[Alias("PCode.Orleans.ProjectGitCacheOutcome")]
public enum ProjectGitCacheOutcome
{
    /// <summary>
    /// None is the default value of zero, so an unset outcome reads as None.
    /// </summary>
    None,
    CacheHit,
    Refreshed,
    PreservedStaleSnapshot,
    InvalidRepository,
    RefreshFailed
}

/// <summary>
/// Reason strings are compared as plain text, so changing a value breaks matching against values
/// already sent or stored.
/// </summary>
public static class ProjectGitRefreshReasons
{
    public const string ProposalArchiveCompleted = "proposal_archive_completed";
}

public enum ProposalImportEntryStatus
{
    Imported,
    AlreadyLinked,
    Failed
}

/// <summary>
/// Numbering starts at one, so a default of zero is not a valid stage key.
/// </summary>
[GenerateSerializer]
public enum ProposalStageExecutorKey
{
    Generate = 1,
    Execute = 2,
    Archive = 3
}

/// <summary>
/// 会话 steer 状态枚举值。
/// </summary>
public static class SessionSteerStates
{
    /// <summary>
    /// Stored and compared as lowercase strings, so these exact spellings must not change.
    /// </summary>
    public const string Sent = "sent";
    public const string Delivered = "delivered";
    public const string Queued = "queued";
}

/// <summary>
/// 最近修改仓库聚合 Grain 的常量。
/// </summary>
public static class RecentChangedRepoConstants
{
    /// <summary>
    /// 固定的最近修改仓库聚合键。
    /// </summary>
    public const string GrainKey = "recent-changed-repo";

    /// <summary>
    /// 保留的最近修改仓库最大条数。
    /// </summary>
    public const int MaxEntries = 8;
}

/// <summary>
/// 活跃会话集合聚合 Grain 的常量。
/// </summary>
public static class SessionActivityAggregateGrainKeys
{
    /// <summary>
    /// 活跃会话集合聚合 Grain 的逻辑键。
    /// </summary>
    public const string GrainKey = "session-activity-aggregate";
}

/// <summary>
/// 会话历史消息 Metadata 约定键名。
/// </summary>
public static class SessionSteerMetadataKeys
{
    /// <summary>
    /// steer 消息的服务端消息标识键名。
    /// </summary>
    public const string PersistedMessageId = "steerMessageId";
}

/// <summary>
/// Category strings may already be persisted with points events, so they must stay stable.
/// </summary>
public static class UserPointsSourceCategories
{
    public const string DailyActivity = "daily-activity";
    public const string DailyCompletion = "daily-completion";
    public const string GlobalAchievement = "global-achievement";
    public const string Recognition = "recognition";
}

public static class UserPointsRules
{
    /// <summary>
    /// Version tag for the points rules, kept as a string so later rule sets can sit alongside it.
    /// </summary>
    public const string CurrentVersion = "v1";
}

/// <summary>
/// Magpie 能力状态枚举值。
/// </summary>
[GenerateSerializer]
[Alias("PCode.Orleans.MagpieCapabilityState")]
public enum MagpieCapabilityState
{
    /// <summary>
    /// Zero is Unknown, so a default or missing value never reads as Supported.
    /// </summary>
    Unknown = 0,
    Supported = 1,
    Unsupported = 2
}

/// <summary>
/// 上游 Magpie 的启用状态枚举值。
/// </summary>
[GenerateSerializer]
[Alias("PCode.Orleans.MagpieUpstreamEnablement")]
public enum MagpieUpstreamEnablement
{
    /// <summary>
    /// Zero is Undetermined, so an unset value is never taken as enabled.
    /// </summary>
    Undetermined = 0,
    Enabled = 1,
    DisabledUpstream = 2
}
