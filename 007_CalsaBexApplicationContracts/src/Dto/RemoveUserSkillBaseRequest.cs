namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class RemoveUserSkillBaseRequest
{
    [Id(0)] public string BaseId { get; set; } = string.Empty;
}
