/*
 * Carries a preview file's path, not its content, together with its content type and caching
 * strings.
 */
namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class ProjectDesignSitePreviewResultDto
{
    [Id(0)] public string FilePath { get; set; } = string.Empty;
    [Id(1)] public string ContentType { get; set; } = string.Empty;
    [Id(2)] public string? CacheControl { get; set; }
    [Id(3)] public string ETag { get; set; } = string.Empty;
    [Id(4)] public string LastModified { get; set; } = string.Empty;
    [Id(5)] public string? Expires { get; set; }
}
