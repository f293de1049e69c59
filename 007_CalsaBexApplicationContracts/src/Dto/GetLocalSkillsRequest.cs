namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class GetLocalSkillsRequest
{
    [Id(0)] public string Slug { get; set; } = string.Empty;
    [Id(1)] public string Body { get; set; } = string.Empty;
    [Id(2)] public string BaseId { get; set; } = string.Empty;
}
