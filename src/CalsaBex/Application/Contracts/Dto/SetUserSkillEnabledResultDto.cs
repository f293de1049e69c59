/*
 * Echoes the base id, skill slug and enabled state of a skill change, with whether it succeeded
 * and an optional message for the user.
 */
namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class SetUserSkillEnabledResultDto
{
    [Id(0)] public bool Succeeded { get; set; }
    [Id(1)] public string? UserMessage { get; set; }
    [Id(2)] public string BaseId { get; set; } = string.Empty;
    [Id(3)] public string SkillSlug { get; set; } = string.Empty;
    [Id(4)] public bool Enabled { get; set; }
}
