/*
 * Serializable request to add a skill base by path, with an optional label.
 */
namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class AddUserSkillBaseRequestDto
{
    [Id(0)] public string Path { get; set; } = string.Empty;
    [Id(1)] public string? Label { get; set; }
}
