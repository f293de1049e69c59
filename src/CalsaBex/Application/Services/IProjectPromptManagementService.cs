/*
 * Edits a project's prompt library under a project root. It can save or delete one prompt file,
 * replace collections, or sync, and every call returns a library DTO.
 */
#pragma warning disable CS8618
#nullable disable
using CalsaBex.Application.Contracts.Dto;

namespace CalsaBex.Application.Services;

public interface IProjectPromptManagementService
{
    Task<ProjectPromptLibraryDto> SavePromptAsync(
        string projectRoot,
        string fileName,
        SaveProjectPromptRequestDto request,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// expectedHash is nullable, unlike the other string arguments.
    /// </summary>
    Task<ProjectPromptLibraryDto> DeletePromptAsync(
        string projectRoot,
        string fileName,
        string? expectedHash,
        CancellationToken cancellationToken = default);

    Task<ProjectPromptLibraryDto> SaveCollectionsAsync(
        string projectRoot,
        ReplaceProjectPromptCollectionsRequestDto request,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Sync needs only the project root and has no request body.
    /// </summary>
    Task<ProjectPromptLibraryDto> SyncAsync(
        string projectRoot,
        CancellationToken cancellationToken = default);
}
