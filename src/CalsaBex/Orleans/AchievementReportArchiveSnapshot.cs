using Orleans;

namespace CalsaBex.Orleans;

/// <summary>
/// Stores the archived achievement report status for a report date.
/// </summary>
[GenerateSerializer]
[Alias("PCode.Orleans.AchievementReportArchiveSnapshot")]
public sealed class AchievementReportArchiveSnapshot
{
    /// <summary>
    /// Gets or sets the report date key.
    /// </summary>
    [Id(0)]
    public string ReportDate { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the archived timestamp.
    /// </summary>
    [Id(1)]
    public DateTime? ArchivedAtUtc { get; set; }

    /// <summary>
    /// Gets or sets whether an archive record exists.
    /// </summary>
    [Id(2)]
    public bool HasArchiveData { get; set; }

    /// <summary>
    /// Gets or sets the completed achievement count.
    /// </summary>
    [Id(3)]
    public int CompletedCount { get; set; }

    /// <summary>
    /// Gets or sets the total achievement count.
    /// </summary>
    [Id(4)]
    public int TotalCount { get; set; }

    /// <summary>
    /// Gets or sets the completion rate.
    /// </summary>
    [Id(5)]
    public double CompletionRate { get; set; }

    /// <summary>
    /// Gets or sets the latest unlocked achievement snapshot.
    /// </summary>
    [Id(6)]
    public AchievementReportLatestUnlockedSnapshot? LatestUnlocked { get; set; }

    /// <summary>
    /// Gets or sets the pending hint snapshots.
    /// </summary>
    [Id(7)]
    public List<AchievementReportPendingHintSnapshot> PendingHints { get; set; } = [];
}

/// <summary>
/// Stores the latest unlocked achievement snapshot.
/// </summary>
[GenerateSerializer]
[Alias("PCode.Orleans.AchievementReportLatestUnlockedSnapshot")]
public sealed class AchievementReportLatestUnlockedSnapshot
{
    /// <summary>
    /// Id values are the serialized field identity; keep each number fixed and add new fields with
    /// unused numbers instead of renumbering.
    /// </summary>
    [Id(0)]
    public string CanonicalKey { get; set; } = string.Empty;

    [Id(1)]
    public string NameKey { get; set; } = string.Empty;

    [Id(2)]
    public string SourceKind { get; set; } = string.Empty;

    /// <summary>
    /// Stored with a Utc suffix, so callers are expected to supply a UTC timestamp here.
    /// </summary>
    [Id(3)]
    public DateTime UnlockedAtUtc { get; set; }

    /// <summary>
    /// Progress recorded at unlock time, kept next to Target so the report shows both without
    /// reloading the achievement.
    /// </summary>
    [Id(4)]
    public int ProgressAfter { get; set; }

    [Id(5)]
    public int Target { get; set; }

    /// <summary>
    /// Declared as long rather than int, so reward amounts beyond the int range survive
    /// serialization.
    /// </summary>
    [Id(6)]
    public long RewardAmount { get; set; }
}

/// <summary>
/// Stores a pending hint snapshot.
/// </summary>
[GenerateSerializer]
[Alias("PCode.Orleans.AchievementReportPendingHintSnapshot")]
public sealed class AchievementReportPendingHintSnapshot
{
    /// <summary>
    /// Empty string is the default, so a hint built without a key still serializes with a non-null
    /// CanonicalKey.
    /// </summary>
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

    /// <summary>
    /// Stored alongside Progress and Target rather than computed by readers, so the snapshot keeps
    /// the value as it was archived.
    /// </summary>
    [Id(5)]
    public int RemainingCount { get; set; }

    [Id(6)]
    public double CompletionRate { get; set; }
}
