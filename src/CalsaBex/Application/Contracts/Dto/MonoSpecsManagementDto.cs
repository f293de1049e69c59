using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.Dto;

/// <summary>
/// The editable view of a project's MonoSpecs configuration, with the state of every configured
/// repository checkout. YamlPreview is the configuration file as stored.
/// </summary>
[GenerateSerializer]
public class MonoSpecsManagementDto
{
    [Id(0)] public string Version { get; set; } = string.Empty;
    [Id(1)] public string RepoDirectory { get; set; } = string.Empty;
    [Id(2)] public string ConfigPath { get; set; } = string.Empty;
    [Id(3)] public bool CommitWhenArchive { get; set; }
    [Id(4)] public string? YamlPreview { get; set; }
    [Id(5)] public List<MonoSpecsManagementRepositoryDto> Repositories { get; set; } = [];
    [Id(6)] public List<MonoSpecsManagementMetadataEntryDto> Metadata { get; set; } = [];
}
