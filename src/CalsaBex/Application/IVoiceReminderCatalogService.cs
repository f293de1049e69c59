/*
 * Declares cancellable, asynchronous access to a voice reminder catalog. It offers a DTO view, a
 * snapshot, and a lookup of one asset per plugin.
 */
using CalsaBex.Application.Contracts.Dto;

namespace CalsaBex.Application;

public interface IVoiceReminderCatalogService
{
    Task<VoiceReminderCatalogDto> GetCatalogAsync(CancellationToken cancellationToken = default);

    Task<VoiceReminderCatalogSnapshot> GetSnapshotAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Finds one asset by plugin id plus a path relative to that plugin.
    /// </summary>
    Task<VoiceReminderPluginAssetDescriptor> GetPluginAssetAsync(
        string pluginId,
        string relativeAssetPath,
        CancellationToken cancellationToken = default);
}
