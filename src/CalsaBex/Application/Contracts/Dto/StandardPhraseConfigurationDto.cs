/*
 * Holds a whole standard phrase configuration under a schema version: categories, path sources and
 * custom groups, each item with its own Enabled and Order values.
 */
using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class StandardPhraseConfigurationDto
{
    [Id(0)] public string SchemaVersion { get; set; } = string.Empty;
    [Id(1)] public List<StandardPhraseCategoryDto> Categories { get; set; } = [];
    [Id(2)] public List<StandardPhrasePathSourceDto> PathSources { get; set; } = [];
    [Id(3)] public List<StandardPhraseCustomGroupDto> CustomGroups { get; set; } = [];
}
