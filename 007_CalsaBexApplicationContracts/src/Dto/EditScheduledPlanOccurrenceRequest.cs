namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class EditScheduledPlanOccurrenceRequest
{
    [Id(0)] public string Id { get; set; } = string.Empty;
    [Id(1)] public string Body { get; set; } = string.Empty;
}
