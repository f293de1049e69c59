/*
 * Resolves files inside adventure content plugins: a plugin id plus a relative path under the
 * plugin's assets or locales folder yields the physical file, or null. Both public methods go
 * through ResolveFile. ResolveFile looks the trimmed id up in a case-insensitive id-to-folder map,
 * which GetPluginRoots builds from the bundled root and then the mutable root, naming each folder
 * through ReadPluginId. The map lives in the memory cache, so plugins added or removed on disk are
 * seen only once the entry expires.
 */
using System.Text.Json;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Volo.Abp.DependencyInjection;

namespace CalsaBex.Application;

/// <summary>
/// Finds adventure content plugins as the other plugin catalogs do: every sub-folder of the bundled
/// or the mutable plugin folder that holds a manifest.json is one plugin, named by the manifest's
/// pluginId or else by its folder. A bundled plugin wins over a mutable one with the same id.
/// </summary>
public sealed class AdventureContentCatalogService(
    IMemoryCache memoryCache,
    IOptions<AdventureContentPluginOptions> options,
    ILogger<AdventureContentCatalogService> logger) : IAdventureContentCatalogService, ISingletonDependency
{
    /// <summary>
    /// One cache entry holds the whole id-to-folder map, and every lookup shares it until it
    /// expires.
    /// </summary>
    private const string CacheKey = "adventure-content-plugin-roots";
    private const string ManifestFileName = "manifest.json";

    public Task<AdventureContentPluginFileDescriptor?> GetPluginAssetAsync(string pluginId, string assetPath, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        return Task.FromResult(ResolveFile(pluginId, "assets", assetPath));
    }

    public Task<AdventureContentPluginFileDescriptor?> GetPluginLocaleAsync(string pluginId, string locale, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // Only ASCII letters, digits, '-' and '_' pass, so "en-US" maps to locales/en-US.json,
        // while a name with a dot or slash returns null before the disk is read.
        var isLocaleName = !string.IsNullOrWhiteSpace(locale) && locale.All(character => char.IsAsciiLetterOrDigit(character) || character is '-' or '_');
        return Task.FromResult(isLocaleName ? ResolveFile(pluginId, "locales", locale + ".json") : null);
    }

    private AdventureContentPluginFileDescriptor? ResolveFile(string pluginId, string folderName, string relativePath)
    {
        if (string.IsNullOrWhiteSpace(pluginId) ||
            string.IsNullOrWhiteSpace(relativePath) ||
            !GetPluginRoots().TryGetValue(pluginId.Trim(), out var pluginRoot))
        {
            return null;
        }

        // The trailing separator keeps the prefix test exact: without it, a sibling such as
        // "assets2" would pass a StartsWith check against "assets".
        var folder = Path.GetFullPath(Path.Combine(pluginRoot, folderName)) + Path.DirectorySeparatorChar;
        // Leading slashes are stripped because a rooted second argument makes Path.Combine drop
        // the folder; "/img/a.png" thus resolves to the plugin's assets/img/a.png.
        var physicalPath = Path.GetFullPath(Path.Combine(folder, relativePath.Replace('\\', '/').TrimStart('/')));
        // A path that leaves the plugin's folder once ".." segments are collapsed is not served.
        return physicalPath.StartsWith(folder, StringComparison.Ordinal) && File.Exists(physicalPath)
            ? new AdventureContentPluginFileDescriptor { PhysicalPath = physicalPath }
            : null;
    }

    private IReadOnlyDictionary<string, string> GetPluginRoots()
    {
        return memoryCache.GetOrCreate(CacheKey, entry =>
        {
            // Math.Max holds the lifetime at one second or more, even when the setting is zero or
            // negative.
            entry.AbsoluteExpirationRelativeToNow = TimeSpan.FromSeconds(Math.Max(1, options.Value.CacheDurationSeconds));
            var roots = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            // The bundled root is scanned first, and TryAdd keeps the first folder seen for an id;
            // that is how the bundled copy wins.
            foreach (var rootPath in new[] { options.Value.BundledPluginsDirectoryPath, options.Value.PluginsDirectoryPath })
            {
                if (string.IsNullOrWhiteSpace(rootPath) || !Directory.Exists(rootPath))
                {
                    continue;
                }

                // Ordinal folder order makes the result deterministic when two folders in one root
                // declare the same id: the first name in ordinal order keeps it.
                foreach (var pluginRoot in Directory.EnumerateDirectories(rootPath).Order(StringComparer.Ordinal))
                {
                    var pluginId = ReadPluginId(pluginRoot);
                    if (pluginId is not null)
                    {
                        roots.TryAdd(pluginId, pluginRoot);
                    }
                }
            }

            // The cast fixes the cached value's type to the read-only interface this method
            // returns.
            return (IReadOnlyDictionary<string, string>)roots;
        })!;
    }

    private string? ReadPluginId(string pluginRoot)
    {
        var manifestPath = Path.Combine(pluginRoot, ManifestFileName);
        if (!File.Exists(manifestPath))
        {
            return null;
        }

        try
        {
            // Comments and trailing commas are accepted; a file that fails to read or parse is
            // logged and that plugin is left out, instead of failing the whole scan.
            using var manifest = JsonDocument.Parse(File.ReadAllText(manifestPath), new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true });
            // A missing, non-string or blank pluginId falls back to the folder name, so a folder
            // "forest" without an id registers as "forest"; a given id is trimmed.
            return manifest.RootElement.ValueKind == JsonValueKind.Object &&
                   manifest.RootElement.TryGetProperty("pluginId", out var pluginId) &&
                   pluginId.ValueKind == JsonValueKind.String &&
                   !string.IsNullOrWhiteSpace(pluginId.GetString())
                ? pluginId.GetString()!.Trim()
                : Path.GetFileName(pluginRoot);
        }
        catch (Exception exception) when (exception is JsonException or IOException or UnauthorizedAccessException)
        {
            logger.LogWarning(exception, "Adventure content plugin manifest {ManifestPath} could not be read.", manifestPath);
            return null;
        }
    }
}
