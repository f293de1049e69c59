namespace CalsaBex.Application;

public interface IAdventureContentCatalogService
{
    /// <summary>
    /// Resolves a file below the plugin's "assets" folder; null for an unknown plugin or file.
    /// </summary>
    Task<AdventureContentPluginFileDescriptor?> GetPluginAssetAsync(string pluginId, string assetPath, CancellationToken cancellationToken = default);

    /// <summary>
    /// Resolves the plugin's "locales/&lt;locale&gt;.json"; null for an unknown plugin or locale.
    /// </summary>
    Task<AdventureContentPluginFileDescriptor?> GetPluginLocaleAsync(string pluginId, string locale, CancellationToken cancellationToken = default);
}
