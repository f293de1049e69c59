/*
 * Manages installed community presets. It lists installation records, installs, updates,
 * uninstalls or toggles a preset, and refreshes the preset task catalog. Listing local Calrero
 * tasks is a separate call.
 */
using CalsaBex.Application.Contracts.Dto;

namespace CalsaBex.Application.Services;

public interface ICommunityPresetInstallationService
{
    Task<IReadOnlyList<CommunityPresetInstallationRecord>> ListAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Lists local Calrero tasks, as opposed to installed community presets.
    /// </summary>
    Task<LocalCalreroTaskListResult> ListLocalCalreroTasksAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Install and update take request objects, while uninstall and toggling take only a preset id.
    /// </summary>
    Task<CommunityPresetOperationResult> InstallAsync(
        CommunityPresetInstallRequest request,
        CancellationToken cancellationToken = default);

    Task<CommunityPresetOperationResult> UpdateAsync(
        CommunityPresetUpdateRequest request,
        CancellationToken cancellationToken = default);

    Task<CommunityPresetOperationResult> UninstallAsync(
        string presetId,
        CancellationToken cancellationToken = default);

    Task<CommunityPresetOperationResult> SetEnabledAsync(
        string presetId,
        bool enabled,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Refresh returns a preset task catalog result instead of the shared operation result.
    /// </summary>
    Task<PresetTaskCatalogRefreshResult> RefreshAsync(CancellationToken cancellationToken = default);
}
