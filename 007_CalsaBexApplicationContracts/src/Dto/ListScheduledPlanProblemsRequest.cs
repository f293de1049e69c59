using CalsaBex.Models;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class ListScheduledPlanProblemsRequest
{
    [Id(0)] public string ProjectId { get; set; } = string.Empty;
}
