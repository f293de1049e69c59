/*
 * Declares asynchronous access to a hero avatar catalog: reading it as a DTO or as a snapshot,
 * switching one plugin on or off by catalog key, and resolving one plugin asset by plugin id and
 * relative asset path.
 */
using System.Threading;
using System.Threading.Tasks;
using CalsaBex.Application.Contracts.Dto;

namespace CalsaBex.Application;

public interface IHeroAvatarCatalogService
{
    Task<HeroAvatarCatalogDto> GetCatalogAsync(CancellationToken cancellationToken = default);
    /// <summary>
    /// Returns the catalog DTO after the change, so a caller can show the toggled state without a
    /// second read.
    /// </summary>
    Task<HeroAvatarCatalogDto> SetPluginEnablementAsync(string catalogKey, bool isEnabled, CancellationToken cancellationToken = default);
    Task<HeroAvatarCatalogSnapshot> GetSnapshotAsync(CancellationToken cancellationToken = default);
    Task<HeroAvatarPluginAssetDescriptor> GetPluginAssetAsync(string pluginId, string relativeAssetPath, CancellationToken cancellationToken = default);
}
