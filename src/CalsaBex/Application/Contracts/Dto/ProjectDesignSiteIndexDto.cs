/*
 * The design site catalog: its URL, an optional source status, a stored entry count and the
 * entries, with the same string caching fields as the document type.
 */
using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class ProjectDesignSiteIndexDto
{
    [Id(0)] public string CatalogUrl { get; set; } = string.Empty;
    [Id(1)] public string? SourceStatus { get; set; }
    [Id(2)] public int EntryCount { get; set; }
    [Id(3)] public List<ProjectDesignSiteIndexEntryDto> Entries { get; set; } = [];
    [Id(4)] public string? CacheControl { get; set; }
    [Id(5)] public string ETag { get; set; } = string.Empty;
    [Id(6)] public string LastModified { get; set; } = string.Empty;
    [Id(7)] public string? Expires { get; set; }
}
