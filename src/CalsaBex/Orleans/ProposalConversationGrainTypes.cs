using CalsaBex.DomainServices;
using CalsaBex.Models;

namespace CalsaBex.Orleans;

#region Scheduled Message Grain Types

/// <summary>
/// Represents a scheduled message summary for outer cluster callers.
/// </summary>
[GenerateSerializer]
[Alias("CalsaBex.Orleans.ScheduledMessageSummary")]
public record ScheduledMessageSummary
{
    /// <summary>
    /// Gets the scheduled message identifier.
    /// </summary>
    [Id(0)]
    public required Guid Id { get; init; }

    /// <summary>
    /// Gets the message mode.
    /// </summary>
    [Id(1)]
    public required MessageMode Mode { get; init; }

    /// <summary>
    /// Gets the message creation time.
    /// </summary>
    [Id(2)]
    public required DateTime CreatedAt { get; init; }

    /// <summary>
    /// Gets the scheduled execution time in UTC.
    /// </summary>
    [Id(3)]
    public required DateTime DueAtUtc { get; init; }

    /// <summary>
    /// Gets the content preview.
    /// </summary>
    [Id(4)]
    public string ContentPreview { get; init; } = string.Empty;
}

/// <summary>
/// Represents a summary of scheduled messages for a session.
/// </summary>
[GenerateSerializer]
[Alias("CalsaBex.Orleans.ScheduledMessagesSummary")]
public record ScheduledMessagesSummary
{
    /// <summary>
    /// Gets the count of pending scheduled messages.
    /// </summary>
    [Id(0)]
    public required int Count { get; init; }

    /// <summary>
    /// Gets the earliest due time in UTC, or null if no pending messages.
    /// </summary>
    [Id(1)]
    public DateTime? NextDueAtUtc { get; init; }
}
#endregion
