/*
 * A standard word phrase tied to a group by GroupId, with key, label, submitted text, enabled
 * flag, order, source, tags, language and metadata.
 */
using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class ProjectStandardWordPhraseDto
{
    [Id(0)] public string GroupId { get; set; } = string.Empty;
    [Id(1)] public string Key { get; set; } = string.Empty;
    [Id(2)] public string Label { get; set; } = string.Empty;
    /// <summary>
    /// Nullable here, whereas the editable phrase type defaults SubmittedText to empty.
    /// </summary>
    [Id(3)] public string? SubmittedText { get; set; }
    [Id(4)] public bool Enabled { get; set; }
    [Id(5)] public int Order { get; set; }
    [Id(6)] public string SourceType { get; set; } = string.Empty;
    [Id(7)] public string SourceRelativePath { get; set; } = string.Empty;
    [Id(8)] public List<string> Tags { get; set; } = [];
    [Id(9)] public string? Language { get; set; }
    [Id(10)] public Dictionary<string, string> Metadata { get; set; } = new();
}
