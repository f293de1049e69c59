/*
 * Defines Orleans-serializable data for an achievement report archive: a per-date snapshot with
 * completion counts and rate, an optional latest unlocked achievement, and a list of pending
 * hints. The archive snapshot holds the other two classes as its LatestUnlocked and PendingHints
 * members. All three classes are plain property bags with no behavior.
 */
using Orleans;

namespace CalsaBex.Orleans;

/// <summary>
/// Each [Id] number identifies its member in Orleans' serialized form, so existing numbers must not
/// be renumbered or reused when members are added or removed.
/// </summary>
[GenerateSerializer]
public class AchievementReportArchiveSnapshot
{
    [Id(0)]
    public string ReportDate { get; set; } = string.Empty;

    [Id(1)]
    public DateTime? ArchivedAtUtc { get; set; }

    [Id(2)]
    public bool HasArchiveData { get; set; }

    [Id(3)]
    public int CompletedCount { get; set; }

    [Id(4)]
    public int TotalCount { get; set; }

    [Id(5)]
    public double CompletionRate { get; set; }

    [Id(6)]
    public AchievementReportLatestUnlockedSnapshot? LatestUnlocked { get; set; }

    /// <summary>
    /// Starts as an empty list rather than null, so a freshly built snapshot can be iterated
    /// without a null check.
    /// </summary>
    [Id(7)]
    public List<AchievementReportPendingHintSnapshot> PendingHints { get; set; } = new();
}

[GenerateSerializer]
public class AchievementReportLatestUnlockedSnapshot
{
    [Id(0)]
    public string CanonicalKey { get; set; } = string.Empty;

    [Id(1)]
    public string NameKey { get; set; } = string.Empty;

    [Id(2)]
    public string SourceKind { get; set; } = string.Empty;

    [Id(3)]
    public DateTime UnlockedAtUtc { get; set; }

    [Id(4)]
    public int ProgressAfter { get; set; }

    [Id(5)]
    public int Target { get; set; }

    [Id(6)]
    public long RewardAmount { get; set; }
}

[GenerateSerializer]
public class AchievementReportPendingHintSnapshot
{
    [Id(0)]
    public string CanonicalKey { get; set; } = string.Empty;

    [Id(1)]
    public string NameKey { get; set; } = string.Empty;

    [Id(2)]
    public string GoalType { get; set; } = string.Empty;

    [Id(3)]
    public int Progress { get; set; }

    [Id(4)]
    public int Target { get; set; }

    [Id(5)]
    public int RemainingCount { get; set; }

    [Id(6)]
    public double CompletionRate { get; set; }
}
