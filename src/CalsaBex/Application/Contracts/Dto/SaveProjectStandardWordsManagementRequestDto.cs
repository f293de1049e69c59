/*
 * Carries edited standard word groups to save, the schema version they follow, and an optional
 * source version.
 */
using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class SaveProjectStandardWordsManagementRequestDto
{
    [Id(0)] public ProjectStandardWordsSourceVersionDto? SourceVersion { get; set; }
    [Id(1)] public List<ProjectStandardWordsEditableGroupDto> Groups { get; set; } = [];
    [Id(2)] public string SchemaVersion { get; set; } = string.Empty;
}
