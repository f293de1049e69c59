/*
 * Describes a saved project design document: its path, an optional repository path, whether it was
 * newly created, and its version string.
 */
namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class SaveProjectDesignDocumentResultDto
{
    [Id(0)] public string Path { get; set; } = string.Empty;
    [Id(1)] public string? RepositoryPath { get; set; }
    [Id(2)] public bool Created { get; set; }
    [Id(3)] public string Version { get; set; } = string.Empty;
}
