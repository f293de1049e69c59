using System;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class DeleteScheduledPlanOccurrenceRequest
{
    [Id(0)] public string Id { get; set; } = string.Empty;
    [Id(1)] public bool HasOccurrenceAt { get; set; }
    [Id(2)] public DateTime? OccurrenceAt { get; set; }
}
