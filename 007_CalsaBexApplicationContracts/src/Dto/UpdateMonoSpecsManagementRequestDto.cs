using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class UpdateMonoSpecsManagementRequestDto
{
    [Id(0)] public List<string> Repositories { get; set; } = [];
    [Id(1)] public Dictionary<string, string> Metadata { get; set; } = new();
    [Id(2)] public string Version { get; set; } = string.Empty;
    [Id(3)] public string RepoDirectory { get; set; } = string.Empty;
    [Id(4)] public string CommitWhenArchive { get; set; } = string.Empty;
}
