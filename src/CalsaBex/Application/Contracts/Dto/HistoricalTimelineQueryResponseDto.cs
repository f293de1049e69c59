/*
 * One page of timeline events with its pagination state. Both members are initialised, so neither
 * is null on a new instance.
 */
using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class HistoricalTimelineQueryResponseDto
{
    [Id(0)] public List<HistoricalTimelineEventDto> Items { get; set; } = [];
    [Id(1)] public HistoricalTimelinePaginationDto Pagination { get; set; } = new();
}
