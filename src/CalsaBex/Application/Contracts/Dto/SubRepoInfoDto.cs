namespace CalsaBex.Application.Contracts.Dto;

/// <summary>
/// A sub-repository of a MonoSpecs project; HasAgents tells whether it holds an AGENTS.md file.
/// </summary>
[GenerateSerializer]
public class SubRepoInfoDto
{
    [Id(0)] public string Name { get; set; } = string.Empty;
    [Id(1)] public string Path { get; set; } = string.Empty;
    [Id(2)] public bool HasAgents { get; set; }
}
