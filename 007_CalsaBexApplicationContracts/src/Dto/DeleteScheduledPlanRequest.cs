namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class DeleteScheduledPlanRequest
{
    [Id(0)] public string Id { get; set; } = string.Empty;
}
