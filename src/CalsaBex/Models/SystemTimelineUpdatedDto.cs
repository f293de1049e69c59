/*
 * Carries one system timeline event as a MessagePack SignalR payload. It identifies the event,
 * what entity it concerns, a code and serialized metadata, plus optional project, session, source,
 * actor, correlation and creation-time context. The constructor sets the fixed versioned event
 * type.
 */
using System.ComponentModel.DataAnnotations;
using MessagePack;
using KeyAttribute = MessagePack.KeyAttribute;

namespace CalsaBex.Models;

[MessagePackObject]
public class SystemTimelineUpdatedDto : SignalRDtoBase
{
    [Required]
    [Key("eventId")]
    public required string EventId { get; set; }

    [Required]
    [Key("occurredAtUtc")]
    public required DateTime OccurredAtUtc { get; set; }

    [Required]
    [Key("entityType")]
    public required string EntityType { get; set; }

    [Required]
    [Key("entityId")]
    public required string EntityId { get; set; }

    [Required]
    [Key("code")]
    public required string Code { get; set; }

    /// <summary>
    /// Carries [Required] without the required modifier and defaults to "{}", an empty JSON object.
    /// An event built without metadata therefore still passes validation and holds parseable JSON
    /// text.
    /// </summary>
    [Required]
    [Key("metadataJson")]
    public string MetadataJson { get; set; } = "{}";

    [Key("projectId")]
    public string? ProjectId { get; set; }

    [Key("sessionId")]
    public string? SessionId { get; set; }

    [Key("source")]
    public string? Source { get; set; }

    [Key("actorId")]
    public string? ActorId { get; set; }

    [Key("correlationId")]
    public string? CorrelationId { get; set; }

    [Key("createdAtUtc")]
    public DateTime? CreatedAtUtc { get; set; }

    public SystemTimelineUpdatedDto()
    {
        Type = "system.timeline.updated.v1";
        Target = null;
    }
}
