/*
 * Serializable aggregation metadata: when it was taken and its project and repository totals.
 */
using System;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class AggregationMetadataDto
{
    [Id(0)] public DateTime Timestamp { get; set; }
    [Id(1)] public int TotalProjects { get; set; }
    [Id(2)] public int TotalRepositories { get; set; }
}
