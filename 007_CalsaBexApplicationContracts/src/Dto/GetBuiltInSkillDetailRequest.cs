namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class GetBuiltInSkillDetailRequest
{
    [Id(0)] public string Slug { get; set; } = string.Empty;
}
