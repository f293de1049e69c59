/*
 * Filters for a historical timeline query: optional entity type, UTC range, entity, project and
 * session, plus a page size and an optional cursor.
 */
using System;
using CalsaBex.Models;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class HistoricalTimelineQueryRequestDto
{
    [Id(0)] public string? EntityType { get; set; }
    [Id(1)] public DateTime? RangeStartUtc { get; set; }
    [Id(2)] public DateTime? RangeEndUtc { get; set; }
    /// <summary>
    /// Defaults to zero on a new instance.
    /// </summary>
    [Id(3)] public int PageSize { get; set; }
    [Id(4)] public string? EntityId { get; set; }
    [Id(5)] public string? ProjectId { get; set; }
    [Id(6)] public string? SessionId { get; set; }
    [Id(7)] public string? Cursor { get; set; }
}
