namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class RescanUserSkillBaseRequest
{
    [Id(0)] public string BaseId { get; set; } = string.Empty;
}
