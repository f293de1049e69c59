/*
 * Asks to turn one skill on or off, identified by its base id and skill slug.
 */
namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class SetUserSkillEnabledRequestDto
{
    [Id(0)] public string BaseId { get; set; } = string.Empty;
    [Id(1)] public string SkillSlug { get; set; } = string.Empty;
    [Id(2)] public bool Enabled { get; set; }
}
