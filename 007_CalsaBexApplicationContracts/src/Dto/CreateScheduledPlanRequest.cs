using System;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class CreateScheduledPlanRequest
{
    [Id(0)] public string Body { get; set; } = string.Empty;
    [Id(1)] public string Id { get; set; } = string.Empty;
    [Id(2)] public bool HasOccurrenceAt { get; set; }
    [Id(3)] public DateTime? OccurrenceAt { get; set; }
}
