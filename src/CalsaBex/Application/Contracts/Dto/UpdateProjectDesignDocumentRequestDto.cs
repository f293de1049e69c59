/*
 * Sends new design document content for a repository path, along with an expected version.
 */
namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class UpdateProjectDesignDocumentRequestDto
{
    [Id(0)] public string? RepositoryPath { get; set; }
    [Id(1)] public string? ExpectedVersion { get; set; }
    [Id(2)] public string Content { get; set; } = string.Empty;
}
