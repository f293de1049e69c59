/*
 * One recorded event of the historical timeline: the event id and the entity it concerns, two UTC
 * timestamps, optional project, session, actor and correlation links, a code and JSON metadata.
 */
using System.Text.Json;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class HistoricalTimelineEventDto
{
    [Id(0)] public string EventId { get; set; } = string.Empty;
    [Id(1)] public DateTime OccurredAtUtc { get; set; }
    [Id(2)] public DateTime CreatedAtUtc { get; set; }
    [Id(3)] public string EntityType { get; set; } = string.Empty;
    [Id(4)] public string EntityId { get; set; } = string.Empty;
    [Id(5)] public string? ProjectId { get; set; }
    [Id(6)] public string? SessionId { get; set; }
    [Id(7)] public string Code { get; set; } = string.Empty;
    /// <summary>
    /// JsonElement is a struct; when left unset its ValueKind is Undefined, and reading its content
    /// then throws.
    /// </summary>
    [Id(8)] public JsonElement Metadata { get; set; }
    [Id(9)] public string? Source { get; set; }
    [Id(10)] public string? ActorId { get; set; }
    [Id(11)] public string? CorrelationId { get; set; }
}
