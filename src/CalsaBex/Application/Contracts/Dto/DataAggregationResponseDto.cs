/*
 * Aggregated response holding a list of projects and their aggregation metadata, both initialized
 * to empty objects.
 */
using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class DataAggregationResponseDto
{
    [Id(0)] public List<ProjectDto> Projects { get; set; } = [];
    [Id(1)] public AggregationMetadataDto Metadata { get; set; } = new();
}
