using MessagePack;
using Orleans;

namespace CalsaBex.Orleans;

/// <summary>
/// Persisted queue entry for one local achievement that still needs Steam projection.
/// </summary>
[MessagePackObject]
[GenerateSerializer]
public sealed class GlobalAchievementSteamSyncEntry
{
    /// <summary>
    /// Key and Id numbers fix each member's slot in the MessagePack and Orleans wire formats, so a
    /// stored or in-flight entry only reads back correctly if existing numbers stay on the same
    /// members.
    /// </summary>
    [Key(0)]
    [Id(0)]
    public string LocalAchievementId { get; set; } = string.Empty;

    [Key(1)]
    [Id(1)]
    public string SteamAchievementId { get; set; } = string.Empty;

    [Key(2)]
    [Id(2)]
    public string Status { get; set; } = string.Empty;

    /// <summary>
    /// Null until the first attempt is recorded.
    /// </summary>
    [Key(3)]
    [Id(3)]
    public DateTime? LastAttemptAtUtc { get; set; }

    /// <summary>
    /// Null means no attempt has been recorded as succeeding yet.
    /// </summary>
    [Key(4)]
    [Id(4)]
    public DateTime? LastSuccessAtUtc { get; set; }

    [Key(5)]
    [Id(5)]
    public int AttemptCount { get; set; }

    [Key(6)]
    [Id(6)]
    public string? LastErrorSummary { get; set; }
}

/// <summary>
/// External timeline event appended to one global account aggregate.
/// </summary>
[MessagePackObject]
[GenerateSerializer]
public sealed class GlobalAchievementTimelineEventRequest
{
    [Key(0)]
    [Id(0)]
    public string Code { get; set; } = string.Empty;

    [Key(1)]
    [Id(1)]
    public string? SourceEventId { get; set; }

    [Key(2)]
    [Id(2)]
    public string? SourceDedupeKey { get; set; }

    /// <summary>
    /// Not nullable, so an unset value serializes as DateTime.MinValue rather than as missing.
    /// </summary>
    [Key(3)]
    [Id(3)]
    public DateTime OccurredAtUtc { get; set; }

    [Key(4)]
    [Id(4)]
    public string? MetadataJson { get; set; }
}

/// <summary>
/// Result payload written back after one Steam sync attempt for a local achievement.
/// </summary>
[MessagePackObject]
[GenerateSerializer]
public sealed class GlobalAchievementSteamSyncResultRequest
{
    [Key(0)]
    [Id(0)]
    public string LocalAchievementId { get; set; } = string.Empty;

    [Key(1)]
    [Id(1)]
    public string SteamAchievementId { get; set; } = string.Empty;

    /// <summary>
    /// When false, ErrorSummary is the place for the failure text.
    /// </summary>
    [Key(2)]
    [Id(2)]
    public bool Succeeded { get; set; }

    [Key(3)]
    [Id(3)]
    public DateTime AttemptedAtUtc { get; set; }

    [Key(4)]
    [Id(4)]
    public string? ErrorSummary { get; set; }
}
