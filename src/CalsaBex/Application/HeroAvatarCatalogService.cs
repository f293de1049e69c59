/*
 * Builds a catalog of hero avatars from the plugins a loader reports as active or disabled. It
 * serves the catalog as transfer objects, changes plugin enablement, and resolves plugin asset
 * files on disk. GetSnapshotAsync is the only way to reach a snapshot: depending on options it
 * either builds a fresh one on each call or caches it under one fixed key for a configured number
 * of seconds. Enablement changes and DLC invalidation both remove that key, so the next read
 * rebuilds. BuildSnapshot turns active manifests into selectable style packs and per-slot entries,
 * adds disabled plugins as non-selectable packs without entries, orders the plugins, picks a
 * default avatar and hashes the content into a short version string. ToDto copies the snapshot
 * into new lists, so the returned objects don't share the cached collections.
 */
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using CalsaBex.Application.Contracts.Dto;

namespace CalsaBex.Application;

public sealed class HeroAvatarCatalogService : IHeroAvatarCatalogService, IDlcDerivedCatalogInvalidator
{
    /// <summary>
    /// The whole snapshot lives under this one key, and every invalidation path removes only this
    /// key.
    /// </summary>
    private const string CacheKey = "hero-avatar-catalog-snapshot";
    /// <summary>
    /// Chosen as an entry's default size whenever it is available, and the size under which a
    /// slot's single legacy AssetFile is filed.
    /// </summary>
    private const int DefaultHeroAvatarSize = 512;
    /// <summary>
    /// Only these sizes are kept from a slot's AssetFilesBySize; any other size is dropped without
    /// a diagnostic.
    /// </summary>
    private static readonly int[] NormalizedSizes = [64, 128, 512];
    private readonly HeroAvatarPluginLoader _pluginLoader;
    private readonly HeroAvatarPluginStateStore _stateStore;
    private readonly IMemoryCache _memoryCache;
    private readonly HeroAvatarPluginOptions _options;
    private readonly ILogger<HeroAvatarCatalogService> _logger;

    public HeroAvatarCatalogService(
        HeroAvatarPluginLoader pluginLoader,
        HeroAvatarPluginStateStore stateStore,
        IMemoryCache memoryCache,
        IOptions<HeroAvatarPluginOptions> options,
        ILogger<HeroAvatarCatalogService> logger)
    {
        _pluginLoader = pluginLoader;
        _stateStore = stateStore;
        _memoryCache = memoryCache;
        // Options are read once here, so this instance does not see later changes to the bound
        // values.
        _options = options.Value;
        _logger = logger;
    }

    /// <summary>
    /// Each call maps the snapshot, which may be cached, into new DTO instances.
    /// </summary>
    public async Task<HeroAvatarCatalogDto> GetCatalogAsync(CancellationToken cancellationToken = default)
    {
        var snapshot = await GetSnapshotAsync(cancellationToken);
        return ToDto(snapshot);
    }

    public async Task<HeroAvatarCatalogDto> SetPluginEnablementAsync(
        string catalogKey,
        bool isEnabled,
        CancellationToken cancellationToken = default)
    {
        if (string.IsNullOrWhiteSpace(catalogKey))
        {
            throw new ArgumentException("Catalog key is required.", nameof(catalogKey));
        }

        // The state store is written before the cache entry is removed, so the GetCatalogAsync
        // below rebuilds instead of returning the snapshot cached before the change.
        await _stateStore.SetEnablementAsync(catalogKey, isEnabled, cancellationToken);
        _memoryCache.Remove(CacheKey);
        return await GetCatalogAsync(cancellationToken);
    }

    /// <summary>
    /// Runs synchronously despite returning a Task, and checks the token only once at the start.
    /// With caching turned off, every caller, asset lookups included, pays for a full
    /// BuildSnapshot.
    /// </summary>
    public Task<HeroAvatarCatalogSnapshot> GetSnapshotAsync(CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        if (!_options.EnableInMemoryCache)
        {
            return Task.FromResult(BuildSnapshot());
        }

        // A null stored under the key counts as a miss and leads to a rebuild.
        if (_memoryCache.TryGetValue(CacheKey, out HeroAvatarCatalogSnapshot cached) && cached is not null)
        {
            return Task.FromResult(cached);
        }

        var snapshot = BuildSnapshot();
        // The duration has a floor of one second, so a CacheDurationSeconds of 0 or -5 still
        // caches for 1 second.
        _memoryCache.Set(CacheKey, snapshot, TimeSpan.FromSeconds(Math.Max(1, _options.CacheDurationSeconds)));
        return Task.FromResult(snapshot);
    }

    /// <summary>
    /// Every rejection returns null instead of throwing: blank arguments, an unknown or
    /// non-selectable plugin, no root path, a parent-directory segment, a non-AVIF path, a resolved
    /// path outside the plugin's assets folder, or a file that does not exist.
    /// </summary>
    public async Task<HeroAvatarPluginAssetDescriptor?> GetPluginAssetAsync(string pluginId, string relativeAssetPath, CancellationToken cancellationToken = default)
    {
        if (string.IsNullOrWhiteSpace(pluginId) || string.IsNullOrWhiteSpace(relativeAssetPath))
        {
            return null;
        }

        var snapshot = await GetSnapshotAsync(cancellationToken);
        // PluginsById holds only selectable plugins, so disabled plugin ids fail here. The id is
        // trimmed and matched case-insensitively.
        if (!snapshot.PluginsById.TryGetValue(pluginId.Trim(), out var plugin) ||
            !plugin.IsSelectable ||
            string.IsNullOrWhiteSpace(plugin.PluginRootPath))
        {
            return null;
        }

        // Separators are unified and leading slashes dropped, for example "\styles\a.avif" becomes
        // "styles/a.avif", before any checks run.
        var normalizedRelativePath = relativeAssetPath.Replace('\\', '/').TrimStart('/');
        // A text check against climbing out of the assets folder, done before any path is resolved
        // against the filesystem.
        if (normalizedRelativePath.Contains("../", StringComparison.Ordinal))
        {
            return null;
        }

        if (!HeroAvatarFormat.IsAvifAssetPath(normalizedRelativePath))
        {
            return null;
        }

        // Files are served only from the "assets" subfolder of the plugin root. Both paths pass
        // through GetFullPath, so the prefix test compares resolved absolute paths.
        var pluginAssetsRoot = Path.GetFullPath(Path.Combine(plugin.PluginRootPath, "assets"));
        var candidate = Path.GetFullPath(Path.Combine(pluginAssetsRoot, normalizedRelativePath.Replace('/', Path.DirectorySeparatorChar)));
        // The containment test ignores case and runs before the existence check, so files outside
        // the folder are never probed.
        if (!candidate.StartsWith(pluginAssetsRoot, StringComparison.OrdinalIgnoreCase) || !File.Exists(candidate))
        {
            return null;
        }

        return new HeroAvatarPluginAssetDescriptor
        {
            PhysicalPath = candidate
        };
    }

    /// <summary>
    /// The dlcId is ignored: any DLC change drops the whole snapshot, which the next
    /// GetSnapshotAsync rebuilds.
    /// </summary>
    public Task InvalidateAsync(string dlcId, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        _memoryCache.Remove(CacheKey);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Calls the loader exactly once. Active plugins become selectable plugins with entries, and
    /// disabled plugins become metadata only. The result is ordered, indexed and versioned in that
    /// sequence.
    /// </summary>
    private HeroAvatarCatalogSnapshot BuildSnapshot()
    {
        var loadResult = _pluginLoader.Load();
        // The timestamp is taken before processing starts and is left out of the catalog version.
        var generatedAtUtc = DateTime.UtcNow;
        var selectablePlugins = new List<HeroAvatarPluginRuntime>();
        var disabledPlugins = new List<HeroAvatarPluginRuntime>();
        var stylePacks = new List<HeroAvatarStylePackRuntime>();
        var entries = new List<HeroAvatarManifestEntryRuntime>();
        var featuredStyleKeys = new List<string>();
        // styleOrder counts style packs across all active plugins, so entry Order is global to the
        // catalog. pluginOrder keeps counting through both loops, which makes every SortOrder
        // unique.
        var styleOrder = 0;
        var pluginOrder = 0;

        foreach (var source in loadResult.ActivePlugins)
        {
            var pluginStylePacks = new List<HeroAvatarStylePackRuntime>();

            foreach (var manifestStylePack in source.Manifest.StylePacks)
            {
                // Slots are sorted by number and treated as 1-based: the avatar id and Order both
                // use Slot - 1.
                var stylePackEntries = manifestStylePack.Slots
                    .OrderBy(slot => slot.Slot)
                    .Select(slot =>
                    {
                        var assetPathsBySize = BuildAssetPathsBySize(source, slot);
                        var availableSizes = assetPathsBySize.Keys.OrderBy(size => size).ToList();
                        var defaultSize = ResolveDefaultSize(availableSizes);
                        // If a slot yields no usable asset files, availableSizes is empty and
                        // ResolveDefaultSize returns 512. This indexer then throws
                        // KeyNotFoundException, which ends the whole build.
                        var defaultAssetPath = assetPathsBySize[defaultSize];
                        var avatarId = HeroAvatarCatalogRegistry.BuildAvatarId(manifestStylePack.StyleKey, slot.Slot - 1);

                        // Order is styleOrder * 12 + (Slot - 1). For example, the third pack
                        // overall (styleOrder 2), slot 5, gives 28. A pack with more than 12 slots
                        // produces orders that overlap the next pack's. AssetPath and
                        // DefaultAssetPath both hold the path for the default size.
                        return new HeroAvatarManifestEntryRuntime
                        {
                            Id = avatarId,
                            AssetPath = defaultAssetPath,
                            DefaultAssetPath = defaultAssetPath,
                            DefaultSize = defaultSize,
                            AvailableSizes = availableSizes,
                            AssetPathsBySize = assetPathsBySize,
                            StyleKey = manifestStylePack.StyleKey,
                            StyleLabel = manifestStylePack.Label,
                            StyleSummary = manifestStylePack.Summary,
                            VariantKey = slot.VariantKey,
                            VariantLabel = slot.VariantLabel,
                            Accent = slot.Accent,
                            Slot = slot.Slot,
                            Order = styleOrder * 12 + (slot.Slot - 1),
                            Alt = slot.Alt,
                            PluginCatalogKey = source.CatalogKey,
                            PluginId = source.Manifest.PluginId,
                            PluginDisplayName = source.Manifest.DisplayName,
                            PluginVersion = source.Manifest.Version,
                            PluginStatus = "active",
                            PluginSourceKind = source.SourceKind,
                            DlcId = source.DlcId,
                            DlcDisplayName = source.DlcDisplayName,
                            DlcVersion = source.DlcVersion,
                            DlcLifecycleState = source.DlcLifecycleState,
                            PluginEnablementState = "enabled",
                            IsSelectable = true
                        };
                    })
                    .ToList();

                // The pack keeps the same list instance of entries that is also appended to the
                // flat entries list.
                var runtimeStylePack = new HeroAvatarStylePackRuntime
                {
                    Key = manifestStylePack.StyleKey,
                    Label = manifestStylePack.Label,
                    Summary = manifestStylePack.Summary,
                    VariantType = manifestStylePack.VariantType,
                    PluginCatalogKey = source.CatalogKey,
                    PluginId = source.Manifest.PluginId,
                    PluginDisplayName = source.Manifest.DisplayName,
                    PluginVersion = source.Manifest.Version,
                    PluginStatus = "active",
                    PluginSourceKind = source.SourceKind,
                    DlcId = source.DlcId,
                    DlcDisplayName = source.DlcDisplayName,
                    DlcVersion = source.DlcVersion,
                    DlcLifecycleState = source.DlcLifecycleState,
                    PluginEnablementState = "enabled",
                    IsSelectable = true,
                    IsFeatured = manifestStylePack.IsFeatured,
                    AssetBasePath = BuildPluginAssetBasePath(source),
                    Entries = stylePackEntries
                };

                // Each active pack is recorded three times: in the catalog-wide pack list, through
                // its entries in the flat entry list, and in its own plugin's pack list.
                stylePacks.Add(runtimeStylePack);
                entries.AddRange(stylePackEntries);
                pluginStylePacks.Add(runtimeStylePack);

                // Featured keys may repeat across plugins; they are de-duplicated
                // case-insensitively when the snapshot is assembled.
                if (manifestStylePack.IsFeatured)
                {
                    featuredStyleKeys.Add(manifestStylePack.StyleKey);
                }

                styleOrder++;
            }

            // SortOrder uses post-increment, so the first active plugin gets 0.
            selectablePlugins.Add(new HeroAvatarPluginRuntime
            {
                CatalogKey = source.CatalogKey,
                PluginId = source.Manifest.PluginId,
                DisplayName = source.Manifest.DisplayName,
                Version = source.Manifest.Version,
                Description = source.Manifest.Description,
                SourceKind = source.SourceKind,
                Status = "active",
                IsBundled = source.IsBundled,
                IsSelectable = true,
                IsEnabled = true,
                CanToggle = source.CanToggle,
                SortOrder = pluginOrder++,
                PluginRootPath = source.PluginRootPath,
                DlcId = source.DlcId,
                DlcDisplayName = source.DlcDisplayName,
                DlcVersion = source.DlcVersion,
                DlcLifecycleState = source.DlcLifecycleState,
                EnablementState = "enabled",
                Diagnostics = [],
                StylePacks = pluginStylePacks
            });
        }

        // Disabled plugins add style packs with no entries and a null AssetBasePath. They add
        // nothing to entries, featured keys or PluginsById.
        foreach (var disabled in loadResult.DisabledPlugins)
        {
            // A blank version becomes "0.0.0-invalid". The status comes from the diagnostics, and
            // the same values are repeated on the plugin record below.
            var disabledStylePacks = disabled.StylePacks.Select(stylePack => new HeroAvatarStylePackRuntime
            {
                Key = stylePack.StyleKey,
                Label = stylePack.Label,
                Summary = stylePack.Summary,
                VariantType = stylePack.VariantType,
                PluginCatalogKey = disabled.CatalogKey,
                PluginId = disabled.PluginId,
                PluginDisplayName = disabled.DisplayName,
                PluginVersion = string.IsNullOrWhiteSpace(disabled.Version) ? "0.0.0-invalid" : disabled.Version,
                PluginStatus = ResolveDisabledStatus(disabled.Diagnostics),
                PluginSourceKind = disabled.SourceKind,
                DlcId = disabled.DlcId,
                DlcDisplayName = disabled.DlcDisplayName,
                DlcVersion = disabled.DlcVersion,
                DlcLifecycleState = disabled.DlcLifecycleState,
                PluginEnablementState = disabled.EnablementState,
                IsSelectable = false,
                IsFeatured = stylePack.IsFeatured,
                AssetBasePath = null,
                Entries = []
            }).ToList();

            stylePacks.AddRange(disabledStylePacks);

            // IsEnabled reflects the stored enablement state, so a plugin can report enabled while
            // still being unselectable because of a conflict or a manifest error.
            disabledPlugins.Add(new HeroAvatarPluginRuntime
            {
                CatalogKey = disabled.CatalogKey,
                PluginId = disabled.PluginId,
                DisplayName = disabled.DisplayName,
                Version = string.IsNullOrWhiteSpace(disabled.Version) ? "0.0.0-invalid" : disabled.Version,
                Description = disabled.Description,
                SourceKind = disabled.SourceKind,
                Status = ResolveDisabledStatus(disabled.Diagnostics),
                IsBundled = disabled.IsBundled,
                IsSelectable = false,
                IsEnabled = string.Equals(disabled.EnablementState, "enabled", StringComparison.OrdinalIgnoreCase),
                CanToggle = disabled.CanToggle,
                SortOrder = pluginOrder++,
                PluginRootPath = disabled.PluginRootPath,
                DlcId = disabled.DlcId,
                DlcDisplayName = disabled.DlcDisplayName,
                DlcVersion = disabled.DlcVersion,
                DlcLifecycleState = disabled.DlcLifecycleState,
                EnablementState = disabled.EnablementState,
                Diagnostics = disabled.Diagnostics,
                StylePacks = disabledStylePacks
            });
        }

        // Rank 0 is any bundled plugin, even a disabled one, rank 1 is a selectable non-bundled
        // plugin, and rank 2 is the rest. Because SortOrder is unique, the PluginId and CatalogKey
        // tie-breakers never decide the order.
        var allPlugins = selectablePlugins.Concat(disabledPlugins)
            .OrderBy(plugin => plugin.IsBundled ? 0 : plugin.IsSelectable ? 1 : 2)
            .ThenBy(plugin => plugin.SortOrder)
            .ThenBy(plugin => plugin.PluginId, StringComparer.OrdinalIgnoreCase)
            .ThenBy(plugin => plugin.CatalogKey, StringComparer.OrdinalIgnoreCase)
            .ToList();

        // The combined order is split again so that both lists keep it.
        selectablePlugins = allPlugins.Where(plugin => plugin.IsSelectable).ToList();
        disabledPlugins = allPlugins.Where(plugin => !plugin.IsSelectable).ToList();

        // Uses the registry default id if some entry has it, otherwise the first entry's id. An
        // empty catalog still reports the registry default even though no entry has that id.
        var defaultAvatarId = entries
            .Any(entry => string.Equals(entry.Id, HeroAvatarCatalogRegistry.DefaultAvatarId, StringComparison.Ordinal))
                ? HeroAvatarCatalogRegistry.DefaultAvatarId
                : entries.FirstOrDefault()?.Id ?? HeroAvatarCatalogRegistry.DefaultAvatarId;
        // Hashes plugins in their final order and packs and entries in build order, so reordering
        // manifests changes the version.
        var catalogVersion = BuildCatalogVersion(allPlugins, stylePacks, entries);
        // On a key clash a selectable pack replaces a disabled one; otherwise the first one added
        // stays. Active packs are added first, so a disabled pack is stored only when no active
        // pack has its key.
        var stylePacksByKey = new Dictionary<string, HeroAvatarStylePackRuntime>(StringComparer.OrdinalIgnoreCase);
        foreach (var stylePack in stylePacks)
        {
            if (!stylePacksByKey.TryGetValue(stylePack.Key, out var existingStylePack) ||
                !existingStylePack.IsSelectable && stylePack.IsSelectable)
            {
                stylePacksByKey[stylePack.Key] = stylePack;
            }
        }

        _logger.LogInformation(
            "Built hero avatar catalog {CatalogVersion} with {ActivePlugins} active plugins and {DisabledPlugins} disabled plugins.",
            catalogVersion,
            selectablePlugins.Count,
            disabledPlugins.Count);

        // The two ToDictionary calls throw on case-insensitive duplicates of a selectable plugin
        // id or an avatar id, which fails the whole build. Style pack clashes are handled above
        // instead.
        return new HeroAvatarCatalogSnapshot
        {
            CatalogVersion = catalogVersion,
            GeneratedAtUtc = generatedAtUtc,
            DefaultAvatarId = defaultAvatarId,
            FeaturedStyleKeys = featuredStyleKeys.Distinct(StringComparer.OrdinalIgnoreCase).ToList(),
            Plugins = selectablePlugins,
            DisabledPlugins = disabledPlugins,
            StylePacks = stylePacks,
            Entries = entries,
            PluginsById = selectablePlugins.ToDictionary(item => item.PluginId, StringComparer.OrdinalIgnoreCase),
            StylePacksByKey = stylePacksByKey,
            EntriesById = entries.ToDictionary(item => item.Id, StringComparer.OrdinalIgnoreCase)
        };
    }

    /// <summary>
    /// Copies every list and dictionary into new instances. ColorKey and ColorLabel repeat
    /// VariantKey and VariantLabel, and entries appear only for active packs.
    /// </summary>
    private static HeroAvatarCatalogDto ToDto(HeroAvatarCatalogSnapshot snapshot)
    {
        return new HeroAvatarCatalogDto
        {
            CatalogVersion = snapshot.CatalogVersion,
            GeneratedAtUtc = snapshot.GeneratedAtUtc,
            DefaultAvatarId = snapshot.DefaultAvatarId,
            FeaturedStyleKeys = snapshot.FeaturedStyleKeys.ToList(),
            Plugins = snapshot.Plugins.Select(ToPluginDto).ToList(),
            DisabledPlugins = snapshot.DisabledPlugins.Select(ToPluginDto).ToList(),
            StylePacks = snapshot.StylePacks.Select(stylePack => new HeroAvatarStylePackDto
            {
                Key = stylePack.Key,
                Label = stylePack.Label,
                Summary = stylePack.Summary,
                VariantType = stylePack.VariantType,
                AssetBasePath = stylePack.AssetBasePath,
                PluginCatalogKey = stylePack.PluginCatalogKey,
                PluginId = stylePack.PluginId,
                PluginDisplayName = stylePack.PluginDisplayName,
                PluginVersion = stylePack.PluginVersion,
                PluginStatus = stylePack.PluginStatus,
                PluginSourceKind = stylePack.PluginSourceKind,
                DlcId = stylePack.DlcId,
                DlcDisplayName = stylePack.DlcDisplayName,
                DlcVersion = stylePack.DlcVersion,
                DlcLifecycleState = stylePack.DlcLifecycleState,
                PluginEnablementState = stylePack.PluginEnablementState,
                IsSelectable = stylePack.IsSelectable,
                IsFeatured = stylePack.IsFeatured
            }).ToList(),
            Entries = snapshot.Entries.Select(entry => new HeroAvatarManifestEntryDto
            {
                Id = entry.Id,
                AssetPath = entry.AssetPath,
                DefaultAssetPath = entry.DefaultAssetPath,
                DefaultSize = entry.DefaultSize,
                AvailableSizes = entry.AvailableSizes.ToList(),
                AssetPathsBySize = entry.AssetPathsBySize.ToDictionary(pair => pair.Key, pair => pair.Value),
                StyleKey = entry.StyleKey,
                StyleLabel = entry.StyleLabel,
                StyleSummary = entry.StyleSummary,
                VariantKey = entry.VariantKey,
                VariantLabel = entry.VariantLabel,
                ColorKey = entry.VariantKey,
                ColorLabel = entry.VariantLabel,
                Accent = entry.Accent,
                Slot = entry.Slot,
                Order = entry.Order,
                Alt = entry.Alt,
                PluginCatalogKey = entry.PluginCatalogKey,
                PluginId = entry.PluginId,
                PluginDisplayName = entry.PluginDisplayName,
                PluginVersion = entry.PluginVersion,
                PluginStatus = entry.PluginStatus,
                PluginSourceKind = entry.PluginSourceKind,
                DlcId = entry.DlcId,
                DlcDisplayName = entry.DlcDisplayName,
                DlcVersion = entry.DlcVersion,
                DlcLifecycleState = entry.DlcLifecycleState,
                PluginEnablementState = entry.PluginEnablementState,
                IsSelectable = entry.IsSelectable
            }).ToList()
        };
    }

    /// <summary>
    /// When EnablementState is null it is derived from IsEnabled. EntryCount sums the pack entries,
    /// so a disabled plugin reports 0.
    /// </summary>
    private static HeroAvatarPluginPackageDto ToPluginDto(HeroAvatarPluginRuntime plugin)
    {
        return new HeroAvatarPluginPackageDto
        {
            CatalogKey = plugin.CatalogKey,
            PluginId = plugin.PluginId,
            DisplayName = plugin.DisplayName,
            Version = plugin.Version,
            Description = plugin.Description,
            SourceKind = plugin.SourceKind,
            Status = plugin.Status,
            EnablementState = plugin.EnablementState ?? (plugin.IsEnabled ? "enabled" : "disabled"),
            IsBundled = plugin.IsBundled,
            IsSelectable = plugin.IsSelectable,
            IsEnabled = plugin.IsEnabled,
            CanToggle = plugin.CanToggle,
            SortOrder = plugin.SortOrder,
            EntryCount = plugin.StylePacks.Sum(stylePack => stylePack.Entries.Count),
            StylePackKeys = plugin.StylePacks.Select(stylePack => stylePack.Key).ToList(),
            DlcId = plugin.DlcId,
            DlcDisplayName = plugin.DlcDisplayName,
            DlcVersion = plugin.DlcVersion,
            DlcLifecycleState = plugin.DlcLifecycleState,
            Diagnostics = plugin.Diagnostics.Select(diagnostic => new HeroAvatarPluginDiagnosticDto
            {
                Code = diagnostic.Code,
                Message = diagnostic.Message
            }).ToList()
        };
    }

    /// <summary>
    /// Joins the plugin's base path from the registry to each normalized relative file with "/",
    /// keeping the same size keys.
    /// </summary>
    private static Dictionary<int, string> BuildAssetPathsBySize(HeroAvatarPluginSource source, HeroAvatarSlotManifest slot)
    {
        return NormalizeAssetFilesBySize(slot)
            .ToDictionary(
                pair => pair.Key,
                pair => BuildPluginAssetBasePath(source) + "/" + pair.Value);
    }

    /// <summary>
    /// Explicit sized files are read first. The legacy AssetFile fills size 512 only when no
    /// explicit 512 file was given, and entries left blank after normalization are skipped.
    /// </summary>
    private static Dictionary<int, string> NormalizeAssetFilesBySize(HeroAvatarSlotManifest slot)
    {
        var result = new Dictionary<int, string>();

        foreach (var (size, assetFile) in slot.AssetFilesBySize)
        {
            var normalized = NormalizeRelativeAssetPath(assetFile);
            if (NormalizedSizes.Contains(size) && !string.IsNullOrWhiteSpace(normalized))
            {
                result[size] = normalized;
            }
        }

        var legacy = NormalizeRelativeAssetPath(slot.AssetFile);
        if (!string.IsNullOrWhiteSpace(legacy) && !result.ContainsKey(DefaultHeroAvatarSize))
        {
            result[DefaultHeroAvatarSize] = legacy;
        }

        return result;
    }

    /// <summary>
    /// The caller passes sizes in ascending order, so [^1] is the largest. For example, [64,128]
    /// gives 128, [64,128,512] gives 512, and an empty list gives 512.
    /// </summary>
    private static int ResolveDefaultSize(IReadOnlyList<int> availableSizes)
    {
        if (availableSizes.Count == 0)
        {
            return DefaultHeroAvatarSize;
        }

        return availableSizes.Contains(DefaultHeroAvatarSize)
            ? DefaultHeroAvatarSize
            : availableSizes[^1];
    }

    /// <summary>
    /// Null becomes empty. Backslashes become slashes and leading slashes are removed, which keeps
    /// the "/" join in BuildAssetPathsBySize from producing a double slash.
    /// </summary>
    private static string NormalizeRelativeAssetPath(string? assetFile)
    {
        return (assetFile ?? string.Empty).Replace('\\', '/').TrimStart('/');
    }

    private static string BuildPluginAssetBasePath(HeroAvatarPluginSource source)
    {
        return HeroAvatarCatalogRegistry.BuildPluginAssetBasePath(source.Manifest.PluginId);
    }

    /// <summary>
    /// Precedence is conflict, then user, then source-unavailable. Any other diagnostics, or none
    /// at all, give "disabled-manifest-error".
    /// </summary>
    private static string ResolveDisabledStatus(IReadOnlyList<HeroAvatarPluginDiagnostic> diagnostics)
    {
        if (diagnostics.Any(diagnostic => string.Equals(diagnostic.Code, "plugin-id-conflict", StringComparison.OrdinalIgnoreCase) ||
                                          string.Equals(diagnostic.Code, "style-key-conflict", StringComparison.OrdinalIgnoreCase)))
        {
            return "disabled-conflict";
        }

        if (diagnostics.Any(diagnostic => string.Equals(diagnostic.Code, "disabled-user", StringComparison.OrdinalIgnoreCase)))
        {
            return "disabled-user";
        }

        if (diagnostics.Any(diagnostic => string.Equals(diagnostic.Code, "disabled-source-unavailable", StringComparison.OrdinalIgnoreCase)))
        {
            return "disabled-source-unavailable";
        }

        return "disabled-manifest-error";
    }

    /// <summary>
    /// Joins the listed fields of every plugin, pack and entry with '|', hashes the UTF-8 bytes
    /// with SHA-256 and keeps the first 8 bytes as 16 lowercase hex characters. Display names,
    /// descriptions and the timestamp are left out, so rebuilding unchanged content gives the same
    /// version.
    /// </summary>
    private static string BuildCatalogVersion(
        IReadOnlyList<HeroAvatarPluginRuntime> plugins,
        IReadOnlyList<HeroAvatarStylePackRuntime> stylePacks,
        IReadOnlyList<HeroAvatarManifestEntryRuntime> entries)
    {
        var versionMaterial = string.Join(
            '|',
            plugins.Select(plugin => $"{plugin.CatalogKey}:{plugin.PluginId}:{plugin.Version}:{plugin.Status}:{plugin.SourceKind}")
                .Concat(stylePacks.Select(stylePack => $"{stylePack.Key}:{stylePack.PluginId}:{stylePack.IsFeatured}:{stylePack.AssetBasePath}"))
                .Concat(entries.Select(entry => $"{entry.Id}:{entry.PluginId}:{entry.AssetPath}:{entry.DefaultSize}:{string.Join(',', entry.AvailableSizes)}:{string.Join(',', entry.AssetPathsBySize.OrderBy(pair => pair.Key).Select(pair => $"{pair.Key}={pair.Value}"))}:{entry.Order}")));

        var bytes = SHA256.HashData(Encoding.UTF8.GetBytes(versionMaterial));
        return Convert.ToHexString(bytes[..8]).ToLowerInvariant();
    }
}
