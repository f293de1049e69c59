using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class MonoSpecsManagementDto
{
    [Id(0)] public List<MonoSpecsManagementRepositoryDto> Repositories { get; set; } = [];
    [Id(1)] public string Version { get; set; } = string.Empty;
    [Id(2)] public string RepoDirectory { get; set; } = string.Empty;
    [Id(3)] public string ConfigPath { get; set; } = string.Empty;
    [Id(4)] public string CommitWhenArchive { get; set; } = string.Empty;
    [Id(5)] public string YamlPreview { get; set; } = string.Empty;
    [Id(6)] public Dictionary<string, string> Metadata { get; set; } = new();
}
