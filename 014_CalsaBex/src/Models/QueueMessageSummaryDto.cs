using System.Text.Json.Serialization;
using Orleans;

namespace CalsaBex.Models;

/// <summary>
/// Ids and JSON names form the wire contract: properties may be renamed, but keys and Ids must
/// stay.
/// </summary>
[GenerateSerializer]
public class QueueMessageSummaryDto
{
    [Id(0)]
    [JsonPropertyName("index")]
    public int Index { get; init; }

    [Id(1)]
    [JsonPropertyName("mode")]
    public int Mode { get; init; }

    [Id(2)]
    [JsonPropertyName("queuedAt")]
    public DateTime QueuedAt { get; init; }

    [Id(3)]
    [JsonPropertyName("contentPreview")]
    public string ContentPreview { get; init; } = string.Empty;

    [Id(4)]
    [JsonPropertyName("executionMessageId")]
    public string? ExecutionMessageId { get; init; }

    [Id(5)]
    [JsonPropertyName("canSteer")]
    public bool CanSteer { get; init; }

    /// <summary>
    /// Nullable, so null stays distinct from false; readers must handle three states.
    /// </summary>
    [Id(6)]
    [JsonPropertyName("scheduled")]
    public bool? Scheduled { get; init; }

    [Id(7)]
    [JsonPropertyName("dueAtUtc")]
    public DateTime? DueAtUtc { get; init; }

    [Id(8)]
    [JsonPropertyName("scheduledMessageId")]
    public Guid? ScheduledMessageId { get; init; }
}
