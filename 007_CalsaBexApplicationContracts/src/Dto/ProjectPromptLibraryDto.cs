namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class ProjectPromptLibraryDto
{
    [Id(0)] public string Folder { get; set; } = string.Empty;
    [Id(1)] public bool Exists { get; set; }
    [Id(2)] public bool Truncated { get; set; }
    [Id(3)] public string IndexState { get; set; } = string.Empty;
    [Id(4)] public string IndexError { get; set; } = string.Empty;
    [Id(5)] public string IndexHash { get; set; } = string.Empty;
}
