using System;
using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class ProjectDto
{
    [Id(0)] public string Id { get; set; } = string.Empty;
    [Id(1)] public string Name { get; set; } = string.Empty;
    [Id(2)] public string Path { get; set; } = string.Empty;
    [Id(3)] public string Description { get; set; } = string.Empty;
    [Id(4)] public DateTime? CreationTime { get; set; }
    [Id(5)] public DateTime? LastModificationTime { get; set; }
    [Id(6)] public bool IsMonoSpecs { get; set; }
    [Id(7)] public string MonoSpecsVersion { get; set; } = string.Empty;
    [Id(8)] public string MonoSpecsCommitWhenArchive { get; set; } = string.Empty;
    [Id(9)] public string MonoSpecsRepoDirectory { get; set; } = string.Empty;
    [Id(10)] public List<string> SubRepositories { get; set; } = [];
}
