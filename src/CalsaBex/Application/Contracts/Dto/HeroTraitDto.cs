/*
 * A trait attached to a hero: optional links to a source trait and a catalog entry, a non-nullable
 * name and prompt, an optional summary and prompt path, and a sort order.
 */
namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class HeroTraitDto
{
    [Id(0)] public string? SourceTraitId { get; set; }
    [Id(1)] public string? TraitCatalogId { get; set; }
    [Id(2)] public string Name { get; set; } = string.Empty;
    [Id(3)] public string? Summary { get; set; }
    [Id(4)] public string Prompt { get; set; } = string.Empty;
    [Id(5)] public string? PromptPath { get; set; }
    [Id(6)] public int SortOrder { get; set; }
}
