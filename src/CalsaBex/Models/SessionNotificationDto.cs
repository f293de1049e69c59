/*
 * Carries one session notification, made of a kind, a time and a free-form JSON payload, and wraps
 * it in an update message for SignalR. The payload is held as raw JSON text, so Orleans and
 * MessagePack serialize a plain string, while System.Text.Json writes it as a nested object named
 * payload.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json;
using System.Text.Json.Serialization;
using MessagePack;
using KeyAttribute = MessagePack.KeyAttribute;
using Orleans;

namespace CalsaBex.Models;

[GenerateSerializer]
[Alias("CalsaBex.Models.SessionNotificationDto")]
[MessagePackObject]
public sealed class SessionNotificationDto
{
    [Id(0)]
    [Key("kind")]
    [Required]
    public string Kind { get; set; } = string.Empty;

    [Id(1)]
    [Key("observedAt")]
    public DateTime ObservedAt { get; set; }

    [Id(2)]
    [Key("payloadJson")]
    [JsonIgnore]
    [Required]
    public string PayloadJson { get; set; } = "{}";

    [JsonPropertyName("payload")]
    [IgnoreMember]
    public JsonElement Payload
    {
        // Parses PayloadJson on every read and clones the root so it outlives the parsed document;
        // text that is not valid JSON makes this throw.
        get => JsonDocument.Parse(PayloadJson).RootElement.Clone();
        set => PayloadJson = value.GetRawText();
    }
}

[GenerateSerializer]
[MessagePackObject]
public sealed class SessionNotificationUpdatedDto : SignalRDtoBase
{
    private SessionNotificationUpdatedDto()
    {
        Type = "session.notification.updated.v1";
        Target = null;
    }

    [Id(0)]
    [Key("sessionId")]
    [Required]
    public required SessionId SessionId { get; set; }

    [Id(1)]
    [Key("notification")]
    [Required]
    public required SessionNotificationDto Notification { get; set; }

    public static SessionNotificationUpdatedDto Create(SessionId sessionId, SessionNotificationDto notification)
        => new()
        {
            SessionId = sessionId,
            Notification = notification,
        };
}
