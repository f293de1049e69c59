/*
 * A trait preset listed in the system settings. Unlike HeroTraitDto, its Prompt is nullable and it
 * has no source or catalog links.
 */
namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class HeroTraitPresetDto
{
    [Id(0)] public string Id { get; set; } = string.Empty;
    [Id(1)] public string Name { get; set; } = string.Empty;
    [Id(2)] public string? Summary { get; set; }
    [Id(3)] public string? Prompt { get; set; }
    [Id(4)] public int SortOrder { get; set; }
}
