using System;
using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.Dto;

/// <summary>
/// A project. The MonoSpecs fields and SubRepositories are filled in only when the project path
/// holds a MonoSpecs configuration.
/// </summary>
[GenerateSerializer]
public class ProjectDto
{
    [Id(0)] public Guid Id { get; set; }
    [Id(1)] public string Name { get; set; } = string.Empty;
    [Id(2)] public string Path { get; set; } = string.Empty;
    [Id(3)] public string? Description { get; set; }
    [Id(4)] public DateTime CreationTime { get; set; }
    [Id(5)] public DateTime? LastModificationTime { get; set; }
    [Id(6)] public bool IsMonoSpecs { get; set; }
    [Id(7)] public string? MonoSpecsVersion { get; set; }
    [Id(8)] public bool MonoSpecsCommitWhenArchive { get; set; }
    [Id(9)] public string? MonoSpecsRepoDirectory { get; set; }
    [Id(10)] public List<SubRepoInfoDto> SubRepositories { get; set; } = [];
}
