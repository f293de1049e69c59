/*
 * An editable standard word group that holds its phrases directly, instead of the flat group and
 * phrase lists of the response type; it has no source fields.
 */
using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class ProjectStandardWordsEditableGroupDto
{
    [Id(0)] public string Id { get; set; } = string.Empty;
    [Id(1)] public string Label { get; set; } = string.Empty;
    [Id(2)] public string? ParentId { get; set; }
    [Id(3)] public bool Enabled { get; set; }
    [Id(4)] public int Order { get; set; }
    [Id(5)] public List<string> Tags { get; set; } = [];
    [Id(6)] public string? Language { get; set; }
    [Id(7)] public Dictionary<string, string> Metadata { get; set; } = new();
    [Id(8)] public List<ProjectStandardWordsEditablePhraseDto> Phrases { get; set; } = [];
}
