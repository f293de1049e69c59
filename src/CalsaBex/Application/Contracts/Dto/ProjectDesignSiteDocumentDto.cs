/*
 * One design site document with its content and links, plus caching values (cache control, ETag,
 * last modified, expires) held as strings named after the HTTP caching headers.
 */
namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class ProjectDesignSiteDocumentDto
{
    [Id(0)] public string Slug { get; set; } = string.Empty;
    [Id(1)] public string Title { get; set; } = string.Empty;
    [Id(2)] public string Content { get; set; } = string.Empty;
    [Id(3)] public string DetailUrl { get; set; } = string.Empty;
    [Id(4)] public string DesignDownloadUrl { get; set; } = string.Empty;
    [Id(5)] public string? CacheControl { get; set; }
    [Id(6)] public string ETag { get; set; } = string.Empty;
    [Id(7)] public string LastModified { get; set; } = string.Empty;
    [Id(8)] public string? Expires { get; set; }
}
