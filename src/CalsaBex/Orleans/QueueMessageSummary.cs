/*
 * Immutable Orleans-serializable record describing one queued message; the Alias and Id numbers
 * identify the type and its fields when serialized, so keep them stable when renaming or
 * reordering.
 */
using Orleans;
using CalsaBex.Models;
namespace CalsaBex.Orleans;

/// <summary>
/// Queue message summary record
/// </summary>
[GenerateSerializer]
[Alias("PCode.Orleans.QueueMessageSummary")]
public record QueueMessageSummary
{
    [Id(0)]
    public required int Index { get; init; }

    [Id(1)]
    public required MessageMode Mode { get; init; }

    [Id(2)]
    public required DateTime QueuedAt { get; init; }

    [Id(3)]
    public required string ContentPreview { get; init; }

    /// <summary>
    /// Optional, unlike the required members above; stays empty when not set.
    /// </summary>
    [Id(4)]
    public string ExecutionMessageId { get; init; } = string.Empty;

    [Id(5)]
    public bool CanSteer { get; init; }
}
