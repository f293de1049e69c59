namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class CreateScheduledPlanRequest
{
    [Id(0)] public string Body { get; set; } = string.Empty;
}
