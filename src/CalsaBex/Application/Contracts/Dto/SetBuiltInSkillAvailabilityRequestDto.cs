/*
 * Asks to enable or disable a built-in skill identified by its slug.
 */
namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class SetBuiltInSkillAvailabilityRequestDto
{
    [Id(0)] public string Slug { get; set; } = string.Empty;
    [Id(1)] public bool Enabled { get; set; }
}
