namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class RescanUserSkillBaseRequest
{
    [Id(0)] public string BaseId { get; set; } = string.Empty;
    [Id(1)] public string Body { get; set; } = string.Empty;
}
