/*
 * Declares the lifecycle of installed community presets: listing them as local tasks, installing
 * from a request, and toggling or uninstalling one by preset ID.
 */
using CalsaBex.Application.Contracts.Dto;

namespace CalsaBex.Application.Contracts;

public interface ICommunityPresetInstallationAppService
{
    Task<LocalCalreroTaskListResponseDto> ListAsync(CancellationToken cancellationToken);

    Task<CommunityPresetOperationResponseDto> InstallAsync(
        CommunityPresetInstallRequestDto request,
        CancellationToken cancellationToken);

    Task<CommunityPresetOperationResponseDto> SetEnabledAsync(
        string presetId,
        CommunityPresetEnabledRequestDto request,
        CancellationToken cancellationToken);

    Task<CommunityPresetOperationResponseDto> UninstallAsync(
        string presetId,
        CancellationToken cancellationToken);

    /// <summary>
    /// Refresh returns a bare Task, so callers learn only whether it completed or failed.
    /// </summary>
    Task RefreshAsync(CancellationToken cancellationToken);
}
