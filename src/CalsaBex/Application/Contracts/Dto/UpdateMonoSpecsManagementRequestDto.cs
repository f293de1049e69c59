/*
 * Carries the MonoSpecs management settings to store: version, repository folder, whether
 * archiving commits, and the repository and metadata entries.
 */
using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class UpdateMonoSpecsManagementRequestDto
{
    [Id(0)] public string? Version { get; set; }
    [Id(1)] public string? RepoDirectory { get; set; }
    [Id(2)] public bool CommitWhenArchive { get; set; }
    [Id(3)] public List<MonoSpecsManagementRepositoryDto> Repositories { get; set; } = [];
    [Id(4)] public List<MonoSpecsManagementMetadataEntryDto> Metadata { get; set; } = [];
}
