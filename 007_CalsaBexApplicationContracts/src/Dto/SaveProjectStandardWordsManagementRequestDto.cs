using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class SaveProjectStandardWordsManagementRequestDto
{
    [Id(0)] public string SourceVersion { get; set; } = string.Empty;
    [Id(1)] public List<string> Groups { get; set; } = [];
    [Id(2)] public string SchemaVersion { get; set; } = string.Empty;
}
