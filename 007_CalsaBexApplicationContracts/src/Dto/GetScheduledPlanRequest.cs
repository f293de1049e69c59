namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class GetScheduledPlanRequest
{
    [Id(0)] public string Id { get; set; } = string.Empty;
}
