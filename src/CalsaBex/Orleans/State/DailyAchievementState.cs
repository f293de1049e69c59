/*
 * Serializable per-user daily achievement record: named progress buckets, processed source keys,
 * session lifecycle stages and concurrency counters, the latest notifications, pending reward
 * grants and queued global forwards. The Orleans [Id] numbers, not the property names, identify
 * fields in serialized data, so renumbering breaks previously stored state.
 */
namespace CalsaBex.Orleans.State;

[GenerateSerializer]
[Alias("CalsaBex.Orleans.State.DailyAchievementState")]
public sealed class DailyAchievementState
{
    [Id(0)]
    public string UserId { get; set; } = "__global_single_user__";

    [Id(1)]
    public DateTime? CycleStartedAtUtc { get; set; }

    [Id(2)]
    public DateTime? LastSeenAtUtc { get; set; }

    [Id(3)]
    public DateTime? UpdatedAtUtc { get; set; }

    /// <summary>
    /// Every string-keyed dictionary and set in this type uses ordinal case-insensitive comparison,
    /// so keys that differ only in letter case collapse into one entry.
    /// </summary>
    [Id(4)]
    public Dictionary<string, DailyAchievementBucketState> Buckets { get; set; } =
        new(StringComparer.OrdinalIgnoreCase);

    [Id(5)]
    public HashSet<string> ProcessedSourceKeys { get; set; } = new(StringComparer.OrdinalIgnoreCase);

    [Id(6)]
    public DailyAchievementNotification? LatestNotification { get; set; }

    [Id(7)]
    public string? LastOnlineGrowthNotificationIdentity { get; set; }

    [Id(8)]
    public Dictionary<string, DailyAchievementPendingRewardGrantState> PendingRewardGrants { get; set; } =
        new(StringComparer.OrdinalIgnoreCase);

    [Id(9)]
    public Dictionary<string, int> SessionLifecycleStages { get; set; } = new(StringComparer.OrdinalIgnoreCase);

    [Id(10)]
    public HashSet<string> CompletedFullCycleSessionIds { get; set; } = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Plain counters; nothing in this type keeps them in step with SessionLifecycleStages.
    /// </summary>
    [Id(11)]
    public int CurrentConcurrentSessions { get; set; }

    [Id(12)]
    public int PeakConcurrentSessions { get; set; }

    [Id(13)]
    public DailyAchievementNotification? LatestAchievementNotification { get; set; }

    [Id(14)]
    public Dictionary<string, HashSet<string>> DistinctSourceValues { get; set; } =
        new(StringComparer.OrdinalIgnoreCase);

    [Id(15)]
    public Dictionary<string, string> CompletionContexts { get; set; } = new(StringComparer.OrdinalIgnoreCase);

    [Id(16)]
    public HashSet<string> ForwardedDerivedGlobalSignals { get; set; } = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// A list rather than a set, so duplicate entries are allowed and insertion order is kept.
    /// </summary>
    [Id(17)]
    public List<DailyAchievementPendingGlobalForwardState> PendingGlobalForwards { get; set; } = [];
}
