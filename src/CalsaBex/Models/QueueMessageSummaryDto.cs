/*
 * Describes one queued message for Orleans, System.Text.Json and MessagePack at once, with the
 * JSON and MessagePack names matching as camelCase strings. All properties are init-only, so a
 * summary cannot change after it is built.
 */
using System.Text.Json.Serialization;
using Orleans;

namespace CalsaBex.Models;

[GenerateSerializer]
[MessagePack.MessagePackObject]
public class QueueMessageSummaryDto
{
    /// <summary>
    /// Orleans matches members by these ids 0 to 8, so changing or reusing an id alters how
    /// existing serialized data maps onto the properties.
    /// </summary>
    [Id(0)]
    [JsonPropertyName("index")]
    [MessagePack.Key("index")]
    public int Index { get; init; }

    [Id(1)]
    [JsonPropertyName("mode")]
    [MessagePack.Key("mode")]
    public int Mode { get; init; }

    [Id(2)]
    [JsonPropertyName("queuedAt")]
    [MessagePack.Key("queuedAt")]
    public DateTime QueuedAt { get; init; }

    [Id(3)]
    [JsonPropertyName("contentPreview")]
    [MessagePack.Key("contentPreview")]
    public string ContentPreview { get; init; } = string.Empty;

    [Id(4)]
    [JsonPropertyName("executionMessageId")]
    [MessagePack.Key("executionMessageId")]
    public string? ExecutionMessageId { get; init; }

    [Id(5)]
    [JsonPropertyName("canSteer")]
    [MessagePack.Key("canSteer")]
    public bool CanSteer { get; init; }

    /// <summary>
    /// The nullable schedule fields stay null unless the creating code sets them.
    /// </summary>
    [Id(6)]
    [JsonPropertyName("scheduled")]
    [MessagePack.Key("scheduled")]
    public bool? Scheduled { get; init; }

    [Id(7)]
    [JsonPropertyName("dueAtUtc")]
    [MessagePack.Key("dueAtUtc")]
    public DateTime? DueAtUtc { get; init; }

    [Id(8)]
    [JsonPropertyName("scheduledMessageId")]
    [MessagePack.Key("scheduledMessageId")]
    public Guid? ScheduledMessageId { get; init; }
}
