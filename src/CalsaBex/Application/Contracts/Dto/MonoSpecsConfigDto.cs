using System.Collections.Generic;
using CalsaBex.Application.MonoSpecs;

namespace CalsaBex.Application.Contracts.Dto;

/// <summary>
/// A project's MonoSpecs configuration as parsed; IsMonoSpecs is false when the project has no
/// configuration file. RepoDirectoryRaw keeps the value as written, RepoDirectory the one in use.
/// </summary>
[GenerateSerializer]
public class MonoSpecsConfigDto
{
    [Id(0)] public bool IsMonoSpecs { get; set; }
    [Id(1)] public string ConfigPath { get; set; } = string.Empty;
    [Id(2)] public string RepoDirectory { get; set; } = string.Empty;
    [Id(3)] public string? RepoDirectoryRaw { get; set; }
    [Id(4)] public string? Version { get; set; }
    [Id(5)] public bool CommitWhenArchive { get; set; }
    [Id(6)] public List<MonoSpecsRepositoryConfig>? Repositories { get; set; }
    [Id(7)] public List<MonoSpecsMetadataEntry> Metadata { get; set; } = [];
}
