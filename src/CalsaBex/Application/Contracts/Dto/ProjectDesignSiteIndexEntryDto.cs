/*
 * One catalog entry: slug, title and summary, links to its detail page and design download, and
 * preview image URLs for light and dark themes.
 */
namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class ProjectDesignSiteIndexEntryDto
{
    [Id(0)] public string Slug { get; set; } = string.Empty;
    [Id(1)] public string Title { get; set; } = string.Empty;
    [Id(2)] public string Summary { get; set; } = string.Empty;
    [Id(3)] public string DetailUrl { get; set; } = string.Empty;
    [Id(4)] public string DesignDownloadUrl { get; set; } = string.Empty;
    [Id(5)] public string PreviewLightImageUrl { get; set; } = string.Empty;
    [Id(6)] public string PreviewDarkImageUrl { get; set; } = string.Empty;
}
