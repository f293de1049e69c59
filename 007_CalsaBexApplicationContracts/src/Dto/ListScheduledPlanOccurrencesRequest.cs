using CalsaBex.Models;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class ListScheduledPlanOccurrencesRequest
{
    [Id(0)] public bool HasRangeStart { get; set; }
    [Id(1)] public string RangeStart { get; set; } = string.Empty;
    [Id(2)] public bool HasRangeEnd { get; set; }
    [Id(3)] public string RangeEnd { get; set; } = string.Empty;
    [Id(4)] public bool HasDisplayTimeZone { get; set; }
    [Id(5)] public string DisplayTimeZone { get; set; } = string.Empty;
    [Id(6)] public bool HasCursor { get; set; }
    [Id(7)] public string? Cursor { get; set; }
    [Id(8)] public bool HasProjectId { get; set; }
    [Id(9)] public string ProjectId { get; set; } = string.Empty;
    [Id(10)] public bool HasCollapseDaily { get; set; }
    [Id(11)] public string CollapseDaily { get; set; } = string.Empty;
    [Id(12)] public bool HasAsOf { get; set; }
    [Id(13)] public string AsOf { get; set; } = string.Empty;
}
