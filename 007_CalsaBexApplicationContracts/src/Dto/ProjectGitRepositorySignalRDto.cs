using System;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class ProjectGitRepositorySignalRDto
{
    [Id(0)] public string? RepositoryPath { get; set; }
    [Id(1)] public string FullPath { get; set; } = string.Empty;
    [Id(2)] public string Repository { get; set; } = string.Empty;
    [Id(3)] public string Status { get; set; } = string.Empty;
    [Id(4)] public DateTime RefreshedAtUtc { get; set; }
    [Id(5)] public string StatusSource { get; set; } = string.Empty;
}
