using System.Text.Json;

namespace CalsaBex.Application.Contracts.Dto;

/// <summary>
/// The latest recorded event of one entity type and code, as an example of its shape.
/// </summary>
[GenerateSerializer]
public class HistoricalTimelineEventSampleDto
{
    [Id(0)] public string EntityType { get; set; } = string.Empty;
    [Id(1)] public string Code { get; set; } = string.Empty;
    [Id(2)] public string SampleEntityId { get; set; } = string.Empty;
    [Id(3)] public string? SampleProjectId { get; set; }
    [Id(4)] public string? SampleSessionId { get; set; }
    [Id(5)] public string? SampleSource { get; set; }
    [Id(6)] public string? SampleActorId { get; set; }
    [Id(7)] public string? SampleCorrelationId { get; set; }
    [Id(8)] public JsonElement MetadataExample { get; set; }
}
