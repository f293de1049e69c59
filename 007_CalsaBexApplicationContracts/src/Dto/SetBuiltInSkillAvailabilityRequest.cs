namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class SetBuiltInSkillAvailabilityRequest
{
    [Id(0)] public string Body { get; set; } = string.Empty;
}
