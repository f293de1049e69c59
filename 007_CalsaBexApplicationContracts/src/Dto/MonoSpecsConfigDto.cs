using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class MonoSpecsConfigDto
{
    [Id(0)] public bool IsMonoSpecs { get; set; }
    [Id(1)] public string CommitWhenArchive { get; set; } = string.Empty;
    [Id(2)] public string Version { get; set; } = string.Empty;
    [Id(3)] public string RepoDirectoryRaw { get; set; } = string.Empty;
    [Id(4)] public string RepoDirectory { get; set; } = string.Empty;
    [Id(5)] public string ConfigPath { get; set; } = string.Empty;
    [Id(6)] public Dictionary<string, string> Metadata { get; set; } = new();
    [Id(7)] public List<MonoSpecsManagementRepositoryDto> Repositories { get; set; } = [];
    [Id(8)] public string Code { get; set; } = string.Empty;
    [Id(9)] public string Icon { get; set; } = string.Empty;
    [Id(10)] public List<string> Tags { get; set; } = [];
    [Id(11)] public List<MonoSpecsManagementMetadataEntryDto> MetadataEntries { get; set; } = [];
}
