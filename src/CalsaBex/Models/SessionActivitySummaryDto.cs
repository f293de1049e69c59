/*
 * Defines the message pushed when session activity changes: running, queued and awaiting-input
 * totals, plus lists of running sessions and recent failures, each entry being a session id with a
 * timestamp. Every type carries both Orleans ids and MessagePack keys, so the same objects can
 * cross the Orleans cluster and the SignalR wire. Outside code can build the summary only through
 * Create, because its constructor is private.
 */
using System.ComponentModel.DataAnnotations;
using MessagePack;
using KeyAttribute = MessagePack.KeyAttribute;
using Orleans;

namespace CalsaBex.Models;

[GenerateSerializer]
[MessagePackObject]
public sealed class SessionActivitySummaryUpdatedDto : SignalRDtoBase
{
    /// <summary>
    /// Sets the wire type tag here, so every instance made by Create carries it, and leaves Target
    /// null.
    /// </summary>
    private SessionActivitySummaryUpdatedDto()
    {
        Type = "session.activity.summary.updated.v1";
        Target = null;
    }

    /// <summary>
    /// The Orleans Id numbers and MessagePack Key names identify each field in encoded data, so
    /// renumbering or renaming them changes the encoding.
    /// </summary>
    [Id(0)]
    [Key("streamId")]
    [Required]
    public required string StreamId { get; set; }

    [Id(1)]
    [Key("revision")]
    [Required]
    public required long Revision { get; set; }

    [Id(2)]
    [Key("generatedAt")]
    [Required]
    public required DateTime GeneratedAt { get; set; }

    /// <summary>
    /// The counts are passed in separately from the lists, and nothing here checks that
    /// RunningCount equals RunningSessions.Count.
    /// </summary>
    [Id(3)]
    [Key("runningCount")]
    [Required]
    public required int RunningCount { get; set; }

    [Id(4)]
    [Key("queuedCount")]
    [Required]
    public required int QueuedCount { get; set; }

    [Id(5)]
    [Key("awaitingInputCount")]
    [Required]
    public required int AwaitingInputCount { get; set; }

    [Id(6)]
    [Key("runningSessions")]
    [Required]
    public required List<SessionActivityRunningSessionEntry> RunningSessions { get; set; } = [];

    [Id(7)]
    [Key("recentFailures")]
    [Required]
    public required List<SessionActivityFailureEntry> RecentFailures { get; set; } = [];

    /// <summary>
    /// Assigns the caller's lists by reference, so later changes the caller makes to them show up
    /// in this object.
    /// </summary>
    public static SessionActivitySummaryUpdatedDto Create(
        string streamId,
        long revision,
        DateTime generatedAt,
        int runningCount,
        int queuedCount,
        int awaitingInputCount,
        List<SessionActivityRunningSessionEntry> runningSessions,
        List<SessionActivityFailureEntry> recentFailures) =>
        new()
        {
            StreamId = streamId,
            Revision = revision,
            GeneratedAt = generatedAt,
            RunningCount = runningCount,
            QueuedCount = queuedCount,
            AwaitingInputCount = awaitingInputCount,
            RunningSessions = runningSessions,
            RecentFailures = recentFailures,
        };
}

[GenerateSerializer]
[MessagePackObject]
public sealed class SessionActivityRunningSessionEntry
{
    [Id(0)]
    [Key("sessionId")]
    [Required]
    public required SessionId SessionId { get; set; }

    [Id(1)]
    [Key("startedAt")]
    [Required]
    public required DateTime StartedAt { get; set; }
}

[GenerateSerializer]
[MessagePackObject]
public sealed class SessionActivityFailureEntry
{
    [Id(0)]
    [Key("sessionId")]
    [Required]
    public required SessionId SessionId { get; set; }

    [Id(1)]
    [Key("occurredAt")]
    [Required]
    public required DateTime OccurredAt { get; set; }
}
