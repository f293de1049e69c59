/*
 * A loaded standard word group: id, label, optional parent id, enabled flag, sort order, the
 * source type and relative path it came from, tags, optional language and string metadata.
 */
using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class ProjectStandardWordGroupDto
{
    [Id(0)] public string Id { get; set; } = string.Empty;
    [Id(1)] public string Label { get; set; } = string.Empty;
    [Id(2)] public string? ParentId { get; set; }
    [Id(3)] public bool Enabled { get; set; }
    [Id(4)] public int Order { get; set; }
    [Id(5)] public string SourceType { get; set; } = string.Empty;
    [Id(6)] public string SourceRelativePath { get; set; } = string.Empty;
    [Id(7)] public List<string> Tags { get; set; } = [];
    [Id(8)] public string? Language { get; set; }
    [Id(9)] public Dictionary<string, string> Metadata { get; set; } = new();
}
