using System;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class ProjectGitStatusSignalRDto
{
    [Id(0)] public string Branch { get; set; } = string.Empty;
    [Id(1)] public string RemoteUrl { get; set; } = string.Empty;
    [Id(2)] public string RemoteHost { get; set; } = string.Empty;
    [Id(3)] public bool? IsGitHubRemote { get; set; }
    [Id(4)] public string StatusSource { get; set; } = string.Empty;
    [Id(5)] public bool ServedStaleSnapshot { get; set; }
    [Id(6)] public DateTime RefreshedAtUtc { get; set; }
}
