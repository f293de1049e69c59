/*
 * A list of timeline event samples, empty on a new instance.
 */
using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class HistoricalTimelineSamplesResponseDto
{
    [Id(0)] public List<HistoricalTimelineEventSampleDto> Items { get; set; } = [];
}
