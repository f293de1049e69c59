/*
 * A design document's path, optional repository path, text content, whether it exists, and an
 * optional version string.
 */
namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class ProjectDesignDocumentDto
{
    [Id(0)] public string Path { get; set; } = string.Empty;
    [Id(1)] public string? RepositoryPath { get; set; }
    [Id(2)] public string Content { get; set; } = string.Empty;
    [Id(3)] public bool Exists { get; set; }
    [Id(4)] public string? Version { get; set; }
}
