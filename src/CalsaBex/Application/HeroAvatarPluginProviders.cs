/*
 * Three providers turn plugin folders into HeroAvatarPluginSource records for the loader, and all
 * three read them through HeroAvatarPluginFolderReader. The reader walks the sub-folders of one
 * root in ordinal order, deserializes each manifest.json with lenient JSON options, and yields the
 * folder path with its manifest. Bundled sources come from the bundled folder, minus plugins
 * registered as migrated to a DLC. Filesystem sources come from the user's folder, and DLC sources
 * come from every DLC mount whose name matches the configured collection. Each provider sets the
 * source kind, the catalog and source keys, and whether the user may toggle the plugin.
 */
using System.Text.Json;
using CalsaBex.Dlc;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace CalsaBex.Application;

/// <summary>
/// Reads hero avatar plugin folders: every sub-folder of a root that holds a <c>manifest.json</c>
/// is one plugin. A manifest that cannot be read is skipped with a warning.
/// </summary>
internal static class HeroAvatarPluginFolderReader
{
    internal const string ManifestFileName = "manifest.json";

    /// <summary>
    /// Web defaults match property names case-insensitively and use camelCase, and hand-written
    /// manifests may also contain comments and trailing commas.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web)
    {
        ReadCommentHandling = JsonCommentHandling.Skip,
        AllowTrailingCommas = true
    };

    /// <summary>
    /// This is a lazy iterator: folders are read only as the caller enumerates, and a blank or
    /// missing root yields nothing instead of throwing.
    /// </summary>
    public static IEnumerable<(string PluginRoot, HeroAvatarPluginManifest Manifest)> Read(string rootPath, ILogger logger)
    {
        if (string.IsNullOrWhiteSpace(rootPath) || !Directory.Exists(rootPath))
        {
            yield break;
        }

        // The ordinal sort gives the same order on every file system, and the loader relies on
        // this order to decide which plugin wins a conflict.
        foreach (var pluginRoot in Directory.EnumerateDirectories(rootPath).OrderBy(path => path, StringComparer.Ordinal))
        {
            var manifestPath = Path.Combine(pluginRoot, ManifestFileName);
            // A sub-folder without a manifest is not treated as a plugin and is skipped without a
            // warning.
            if (!File.Exists(manifestPath))
            {
                continue;
            }

            HeroAvatarPluginManifest? manifest = null;
            try
            {
                // Only JSON, IO and access errors are caught and logged; any other exception
                // propagates to whoever enumerates the reader.
                manifest = JsonSerializer.Deserialize<HeroAvatarPluginManifest>(File.ReadAllText(manifestPath), JsonOptions);
            }
            catch (Exception exception) when (exception is JsonException or IOException or UnauthorizedAccessException)
            {
                logger.LogWarning(exception, "Hero avatar plugin manifest {ManifestPath} could not be read.", manifestPath);
            }

            // A manifest containing the literal null deserializes to null and is dropped without a
            // warning.
            if (manifest is not null)
            {
                yield return (pluginRoot, manifest);
            }
        }
    }
}

/// <summary>
/// The plugins shipped with the program (BundledPluginsDirectoryPath). Plugins that moved into a
/// DLC are not offered from here any more.
/// </summary>
public sealed class BundledHeroAvatarPluginProvider
{
    private readonly HeroAvatarPluginOptions _options;
    private readonly ILogger<BundledHeroAvatarPluginProvider> _logger;

    public BundledHeroAvatarPluginProvider(IOptions<HeroAvatarPluginOptions> options, ILogger<BundledHeroAvatarPluginProvider> logger)
    {
        _options = options.Value;
        _logger = logger;
    }

    /// <summary>
    /// The migration check uses the manifest's plugin id exactly as written, with no trimming.
    /// </summary>
    public IReadOnlyList<HeroAvatarPluginSource> GetBundledPlugins()
        => HeroAvatarPluginFolderReader.Read(_options.BundledPluginsDirectoryPath, _logger)
            .Where(plugin => !HeroAvatarCatalogRegistry.IsBundledPluginMigratedToDlc(plugin.Manifest.PluginId))
            .Select(plugin =>
            {
                var folderName = Path.GetFileName(plugin.PluginRoot);
                // Bundled sources are not toggleable, so user overrides never switch them off.
                return new HeroAvatarPluginSource
                {
                    CatalogKey = HeroAvatarCatalogRegistry.BuildCatalogKey(plugin.Manifest.PluginId, "bundled", folderName),
                    SourceKey = folderName,
                    SourceKind = "bundled",
                    IsBundled = true,
                    PluginIdHint = folderName,
                    PluginRootPath = plugin.PluginRoot,
                    CanToggle = false,
                    Manifest = plugin.Manifest
                };
            })
            .ToList();
}

/// <summary>
/// The plugins the user put into PluginsDirectoryPath; the user can switch them off.
/// </summary>
public sealed class FilesystemHeroAvatarPluginProvider
{
    private readonly HeroAvatarPluginOptions _options;
    private readonly ILogger<FilesystemHeroAvatarPluginProvider> _logger;

    public FilesystemHeroAvatarPluginProvider(IOptions<HeroAvatarPluginOptions> options, ILogger<FilesystemHeroAvatarPluginProvider> logger)
    {
        _options = options.Value;
        _logger = logger;
    }

    public IReadOnlyList<HeroAvatarPluginSource> GetFilesystemPlugins()
        => HeroAvatarPluginFolderReader.Read(_options.PluginsDirectoryPath, _logger)
            .Select(plugin =>
            {
                var folderName = Path.GetFileName(plugin.PluginRoot);
                // These are the only toggleable sources, so they are the only ones a stored user
                // override can switch off.
                return new HeroAvatarPluginSource
                {
                    CatalogKey = HeroAvatarCatalogRegistry.BuildCatalogKey(plugin.Manifest.PluginId, "filesystem", folderName),
                    SourceKey = folderName,
                    SourceKind = "filesystem",
                    IsBundled = false,
                    PluginIdHint = folderName,
                    PluginRootPath = plugin.PluginRoot,
                    CanToggle = true,
                    Manifest = plugin.Manifest
                };
            })
            .ToList();
}

/// <summary>
/// The plugins that installed DLCs bring in their hero avatar content collection, with the DLC's
/// state so that the loader can tell an unavailable DLC from a broken plugin.
/// </summary>
public sealed class DlcHeroAvatarPluginProvider
{
    private readonly IDlcCatalogService _dlcCatalogService;
    private readonly HeroAvatarPluginOptions _options;
    private readonly ILogger<DlcHeroAvatarPluginProvider> _logger;

    public DlcHeroAvatarPluginProvider(
        IDlcCatalogService dlcCatalogService,
        IOptions<HeroAvatarPluginOptions> options,
        ILogger<DlcHeroAvatarPluginProvider> logger)
    {
        _dlcCatalogService = dlcCatalogService;
        _options = options.Value;
        _logger = logger;
    }

    public IReadOnlyList<HeroAvatarPluginSource> GetDlcPlugins()
    {
        // The async snapshot is waited on synchronously, so this call blocks the calling thread
        // until the catalog answers.
        var snapshot = _dlcCatalogService.GetSnapshotAsync().GetAwaiter().GetResult();
        var sources = new List<HeroAvatarPluginSource>();
        foreach (var entry in snapshot.EntriesWithContentMounts)
        {
            // A DLC without a manifest falls back to its candidate name as its id.
            var dlcId = entry.Manifest?.DlcId ?? entry.CandidateName;
            // Only mounts whose name matches the configured collection name, ignoring case, are
            // read; one DLC can contribute several such mounts.
            foreach (var mount in entry.ContentMounts.Where(mount =>
                         string.Equals(mount.Name, _options.DlcContentCollectionName, StringComparison.OrdinalIgnoreCase)))
            {
                foreach (var plugin in HeroAvatarPluginFolderReader.Read(mount.RootPath, _logger))
                {
                    // The DLC id is put before the folder name, so DLC "pack" with folder
                    // "knights" gives "pack/knights"; same-named folders in two DLCs then get
                    // different keys.
                    var sourceKey = $"{dlcId}/{Path.GetFileName(plugin.PluginRoot)}";
                    // The lifecycle state is copied here as text rather than filtered; the loader
                    // holds back sources whose DLC is not enabled. The entry's own failure reason
                    // comes first, and otherwise an unavailable mount supplies its first
                    // diagnostic message.
                    sources.Add(new HeroAvatarPluginSource
                    {
                        CatalogKey = HeroAvatarCatalogRegistry.BuildCatalogKey(plugin.Manifest.PluginId, "dlc", sourceKey),
                        SourceKey = sourceKey,
                        SourceKind = "dlc",
                        IsBundled = false,
                        PluginIdHint = Path.GetFileName(plugin.PluginRoot),
                        PluginRootPath = plugin.PluginRoot,
                        DlcId = dlcId,
                        DlcDisplayName = entry.Manifest?.DisplayName,
                        DlcVersion = entry.Manifest?.Version,
                        DlcLifecycleState = entry.LifecycleState.ToString(),
                        DlcHostEnablementState = entry.HostEnablementState,
                        DlcFailureReason = entry.FailureReason ?? (mount.IsAvailable ? null : mount.Diagnostics.FirstOrDefault()?.Message),
                        DlcContentSchemaVersion = mount.SchemaVersion,
                        CanToggle = false,
                        Manifest = plugin.Manifest
                    });
                }
            }
        }

        // The list follows snapshot order, then mount order, then the reader's folder order.
        return sources;
    }
}
