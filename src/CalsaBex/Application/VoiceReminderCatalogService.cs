/*
 * Builds a catalog of voice reminder plugins and their voices from what the plugin loader returns,
 * and can keep that catalog in the memory cache for a set time. GetCatalogAsync gets a snapshot
 * through GetSnapshotAsync, which returns the cached copy or calls BuildSnapshot, and then maps it
 * to DTOs with ToDto. BuildSnapshot turns loader results into runtime records, orders them, drops
 * duplicate plugin ids and stamps a content hash as the catalog version. GetPluginAssetAsync uses
 * the same snapshot to check that a requested file belongs to a selectable plugin's declared voice
 * before resolving it under that plugin's assets folder.
 */
#pragma warning disable CS1591
using System.Security.Cryptography;
using System.Text;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using CalsaBex.Application.Contracts;
using CalsaBex.Application.Contracts.Dto;

namespace CalsaBex.Application;

public sealed class VoiceReminderCatalogService : IVoiceReminderCatalogService
{
    /// <summary>
    /// The whole catalog is cached as one entry under this key, so expiry rebuilds every plugin at
    /// once.
    /// </summary>
    private const string CacheKey = "voice-reminder-catalog-snapshot";
    private readonly VoiceReminderPluginLoader _pluginLoader;
    private readonly IMemoryCache _memoryCache;
    private readonly VoiceReminderPluginOptions _options;
    private readonly ILogger<VoiceReminderCatalogService> _logger;

    public VoiceReminderCatalogService(
        VoiceReminderPluginLoader pluginLoader,
        IMemoryCache memoryCache,
        IOptions<VoiceReminderPluginOptions> options,
        ILogger<VoiceReminderCatalogService> logger)
    {
        _pluginLoader = pluginLoader;
        _memoryCache = memoryCache;
        // Options are read once here, so this instance keeps the values it saw at construction.
        _options = options.Value;
        _logger = logger;
    }

    public async Task<VoiceReminderCatalogDto> GetCatalogAsync(CancellationToken cancellationToken = default)
        => ToDto(await GetSnapshotAsync(cancellationToken));

    public Task<VoiceReminderCatalogSnapshot> GetSnapshotAsync(CancellationToken cancellationToken = default)
    {
        // Cancellation is checked only on entry, because the build that follows runs
        // synchronously.
        cancellationToken.ThrowIfCancellationRequested();
        // With caching off, each call runs the plugin loader again and builds a new snapshot.
        if (!_options.EnableInMemoryCache)
        {
            return Task.FromResult(BuildSnapshot());
        }

        // A null value stored under the key counts as a miss and leads to a rebuild.
        if (_memoryCache.TryGetValue(CacheKey, out VoiceReminderCatalogSnapshot? cached) && cached is not null)
        {
            return Task.FromResult(cached);
        }

        var snapshot = BuildSnapshot();
        // The lifetime is at least one second: a CacheDurationSeconds of 0 or -5 becomes 1 second.
        _memoryCache.Set(
            CacheKey,
            snapshot,
            TimeSpan.FromSeconds(Math.Max(1, _options.CacheDurationSeconds)));
        return Task.FromResult(snapshot);
    }

    public async Task<VoiceReminderPluginAssetDescriptor?> GetPluginAssetAsync(
        string pluginId,
        string relativeAssetPath,
        CancellationToken cancellationToken = default)
    {
        // Blank arguments give null rather than an exception, the same result as an unknown asset.
        if (string.IsNullOrWhiteSpace(pluginId) || string.IsNullOrWhiteSpace(relativeAssetPath))
        {
            return null;
        }

        var snapshot = await GetSnapshotAsync(cancellationToken);
        // The id is trimmed and looked up case-insensitively. Disabled plugins are in PluginsById
        // but are not selectable, so their assets are never served.
        if (!snapshot.PluginsById.TryGetValue(pluginId.Trim(), out var plugin) || !plugin.IsSelectable || string.IsNullOrWhiteSpace(plugin.PluginRootPath))
        {
            return null;
        }

        // Only paths that match a declared voice's AssetFile are accepted, ignoring case. For
        // example, "\voices\a.mp3" normalizes to "voices/a.mp3" and must equal a voice's stored
        // AssetFile.
        var normalizedRelativePath = NormalizeRelativeAssetPath(relativeAssetPath);
        if (normalizedRelativePath is null || !plugin.Voices.Any(voice => string.Equals(voice.AssetFile, normalizedRelativePath, StringComparison.OrdinalIgnoreCase)))
        {
            return null;
        }

        // Both paths are made absolute so that the prefix test compares resolved locations. Any
        // result outside the assets folder, or a file that does not exist, gives null.
        var assetsRoot = Path.GetFullPath(Path.Combine(plugin.PluginRootPath, "assets"));
        var physicalPath = Path.GetFullPath(Path.Combine(assetsRoot, normalizedRelativePath.Replace('/', Path.DirectorySeparatorChar)));
        if (!physicalPath.StartsWith(assetsRoot, StringComparison.OrdinalIgnoreCase) || !File.Exists(physicalPath))
        {
            return null;
        }

        return new VoiceReminderPluginAssetDescriptor
        {
            PhysicalPath = physicalPath
        };
    }

    /// <summary>
    /// Gets plugins from the loader and turns active and disabled entries into runtime records. It
    /// then orders and deduplicates them and indexes plugins by id and voices by selection key.
    /// </summary>
    private VoiceReminderCatalogSnapshot BuildSnapshot()
    {
        var pluginLoadResult = _pluginLoader.Load();
        var generatedAtUtc = DateTime.UtcNow;
        var activePlugins = new List<VoiceReminderPluginRuntime>();
        var disabledPlugins = new List<VoiceReminderPluginRuntime>();
        var allVoices = new List<VoiceReminderVoiceRuntime>();
        // One counter runs across both loops. Active plugins get the lower sort numbers in loader
        // order, and disabled ones follow.
        var nextSortOrder = 0;

        foreach (var source in pluginLoadResult.ActivePlugins)
        {
            var manifest = source.Manifest;
            // Each manifest voice becomes a selectable runtime voice. Its tags are trimmed, blanks
            // are dropped and duplicates are removed ignoring case, so [" Rain", "rain", ""]
            // becomes ["Rain"]. Each plugin's voices are sorted by selection key.
            var voices = manifest.Voices
                .Select(voice => new VoiceReminderVoiceRuntime
                {
                    VoiceId = voice.VoiceId,
                    SelectionKey = voice.SelectionKey,
                    DisplayName = voice.DisplayName,
                    Description = voice.Description,
                    AssetFile = NormalizeRelativeAssetPath(voice.AssetFile) ?? voice.AssetFile.Replace('\\', '/').TrimStart('/'),
                    AssetPath = BuildAssetPath(source, voice),
                    DurationMs = voice.DurationMs,
                    CategoryTags = voice.CategoryTags
                        .Where(tag => !string.IsNullOrWhiteSpace(tag))
                        .Select(tag => tag.Trim())
                        .Distinct(StringComparer.OrdinalIgnoreCase)
                        .ToList(),
                    PluginId = manifest.PluginId,
                    PluginDisplayName = manifest.DisplayName,
                    PluginVersion = manifest.Version,
                    PluginStatus = "active",
                    SourceKind = source.SourceKind,
                    IsSelectable = true
                })
                .OrderBy(voice => voice.SelectionKey, StringComparer.OrdinalIgnoreCase)
                .ToList();

            // A blank minimum version falls back to "0.0.0".
            activePlugins.Add(new VoiceReminderPluginRuntime
            {
                PluginId = manifest.PluginId,
                DisplayName = manifest.DisplayName,
                Version = manifest.Version,
                Description = manifest.Description,
                SourceKind = source.SourceKind,
                Status = "active",
                IsBundled = source.IsBundled,
                IsSelectable = true,
                SortOrder = nextSortOrder++,
                MinWebVersion = string.IsNullOrWhiteSpace(manifest.MinWebVersion) ? "0.0.0" : manifest.MinWebVersion,
                MinApiVersion = string.IsNullOrWhiteSpace(manifest.MinApiVersion) ? "0.0.0" : manifest.MinApiVersion,
                PluginRootPath = source.PluginRootPath,
                Diagnostics = [],
                Voices = voices
            });
            // Only voices from active plugins enter the catalog's voice list.
            allVoices.AddRange(voices);
        }

        foreach (var failure in pluginLoadResult.DisabledPlugins)
        {
            // A plugin that failed to load is listed with no voices and cannot be selected. It
            // keeps the loader's status and diagnostics, and a blank version is shown as
            // "0.0.0-invalid".
            disabledPlugins.Add(new VoiceReminderPluginRuntime
            {
                PluginId = failure.PluginId,
                DisplayName = failure.DisplayName,
                Version = string.IsNullOrWhiteSpace(failure.Version) ? "0.0.0-invalid" : failure.Version,
                Description = failure.Description,
                SourceKind = failure.SourceKind,
                Status = failure.Status,
                IsBundled = failure.IsBundled,
                IsSelectable = false,
                SortOrder = nextSortOrder++,
                MinWebVersion = string.IsNullOrWhiteSpace(failure.MinWebVersion) ? "0.0.0" : failure.MinWebVersion,
                MinApiVersion = string.IsNullOrWhiteSpace(failure.MinApiVersion) ? "0.0.0" : failure.MinApiVersion,
                PluginRootPath = failure.PluginRootPath,
                Diagnostics = failure.Diagnostics,
                Voices = []
            });
        }

        // Bundled plugins come first, then non-bundled active ones, then the rest. Ties are broken
        // by sort order and then by id. A bundled disabled plugin therefore sorts ahead of a
        // non-bundled active one.
        var plugins = activePlugins
            .Concat(disabledPlugins)
            .OrderBy(plugin => plugin.IsBundled ? 0 : plugin.IsSelectable ? 1 : 2)
            .ThenBy(plugin => plugin.SortOrder)
            .ThenBy(plugin => plugin.PluginId, StringComparer.OrdinalIgnoreCase)
            .ToList();
        // Ids are compared ignoring case, so "Rain" and "rain" count as the same id here.
        var duplicatePluginIds = plugins
            .GroupBy(plugin => plugin.PluginId, StringComparer.OrdinalIgnoreCase)
            .Where(group => group.Count() > 1)
            .Select(group => group.Key)
            .OrderBy(pluginId => pluginId, StringComparer.OrdinalIgnoreCase)
            .ToList();
        if (duplicatePluginIds.Count > 0)
        {
            _logger.LogWarning(
                "Deduplicating voice reminder catalog plugins with duplicate ids: {PluginIds}",
                string.Join(", ", duplicatePluginIds));
        }

        // GroupBy keeps the original order, so the first plugin in the ordering above is the one
        // that stays when ids clash.
        plugins = plugins
            .GroupBy(plugin => plugin.PluginId, StringComparer.OrdinalIgnoreCase)
            .Select(group => group.First())
            .ToList();
        // The disabled list is rebuilt after deduplication so that it holds only the entries that
        // stayed.
        disabledPlugins = plugins
            .Where(plugin => !plugin.IsSelectable)
            .ToList();
        var diagnostics = plugins
            .SelectMany(plugin => plugin.Diagnostics)
            .ToList();

        // The version depends only on plugin and voice content, not on build time, so a rebuild
        // with unchanged plugins gives the same version.
        var catalogVersion = BuildCatalogVersion(plugins, allVoices);
        _logger.LogInformation(
            "Built voice reminder catalog {CatalogVersion} with {ActivePlugins} active plugins and {DisabledPlugins} disabled plugins.",
            catalogVersion,
            activePlugins.Count,
            disabledPlugins.Count);

        // ToDictionary throws on a repeated key, so selection keys must be unique, ignoring case,
        // across all voices of active plugins.
        return new VoiceReminderCatalogSnapshot
        {
            CatalogVersion = catalogVersion,
            GeneratedAtUtc = generatedAtUtc,
            Plugins = plugins,
            DisabledPlugins = disabledPlugins,
            Voices = allVoices.OrderBy(voice => voice.SelectionKey, StringComparer.OrdinalIgnoreCase).ToList(),
            Diagnostics = diagnostics,
            PluginsById = plugins.ToDictionary(plugin => plugin.PluginId, StringComparer.OrdinalIgnoreCase),
            VoicesBySelectionKey = allVoices.ToDictionary(voice => voice.SelectionKey, StringComparer.OrdinalIgnoreCase)
        };
    }

    /// <summary>
    /// Builds the API URL for a voice file. The plugin id is URL-escaped, but the asset part is
    /// only normalized. For example, id "my pack" with "sounds\a.mp3" gives
    /// ".../voice-reminder-plugin-assets/my%20pack/assets/sounds/a.mp3".
    /// </summary>
    private static string BuildAssetPath(
        VoiceReminderPluginSource source,
        VoiceReminderManifestVoice voice)
    {
        // If normalization rejects the path, the raw value is used with its slashes converted and
        // leading slashes removed.
        var normalizedAssetPath = NormalizeRelativeAssetPath(voice.AssetFile) ?? voice.AssetFile.Replace('\\', '/').TrimStart('/');
        return $"/api/Notification/voice-reminder-plugin-assets/{Uri.EscapeDataString(source.Manifest.PluginId)}/assets/{normalizedAssetPath}";
    }

    /// <summary>
    /// Converts backslashes to slashes, trims the text and strips leading slashes. It returns null
    /// for blank input, for paths that start with "../" or contain "/../", and for rooted paths.
    /// For example, "/sub\x.mp3" becomes "sub/x.mp3" and "a/../b" becomes null.
    /// </summary>
    private static string? NormalizeRelativeAssetPath(string? relativeAssetPath)
    {
        if (string.IsNullOrWhiteSpace(relativeAssetPath))
        {
            return null;
        }

        var normalized = relativeAssetPath.Replace('\\', '/').Trim().TrimStart('/');
        if (normalized.Length == 0 || normalized.StartsWith("../", StringComparison.Ordinal) || normalized.Contains("/../", StringComparison.Ordinal) || Path.IsPathRooted(normalized))
        {
            return null;
        }

        return normalized;
    }

    /// <summary>
    /// Joins one "id:version:status:source:voiceCount" entry per plugin and one
    /// "key:assetPath:duration" entry per voice with '|'. It then returns the SHA-256 of the UTF-8
    /// bytes as 64 lowercase hex characters, so a change to any field or to the order changes the
    /// version.
    /// </summary>
    private static string BuildCatalogVersion(
        IReadOnlyList<VoiceReminderPluginRuntime> plugins,
        IReadOnlyList<VoiceReminderVoiceRuntime> voices)
    {
        var seed = string.Join(
            '|',
            plugins.Select(plugin => $"{plugin.PluginId}:{plugin.Version}:{plugin.Status}:{plugin.SourceKind}:{plugin.Voices.Count}")
                .Concat(voices.Select(voice => $"{voice.SelectionKey}:{voice.AssetPath}:{voice.DurationMs}")));
        using var sha256 = SHA256.Create();
        return Convert.ToHexString(sha256.ComputeHash(Encoding.UTF8.GetBytes(seed))).ToLowerInvariant();
    }

    /// <summary>
    /// The DTO's Plugins list holds only selectable plugins, and disabled ones are reported
    /// separately. Tags and diagnostics are copied into new lists.
    /// </summary>
    private static VoiceReminderCatalogDto ToDto(VoiceReminderCatalogSnapshot snapshot)
    {
        return new VoiceReminderCatalogDto
        {
            CatalogVersion = snapshot.CatalogVersion,
            GeneratedAtUtc = snapshot.GeneratedAtUtc,
            Plugins = snapshot.Plugins.Where(plugin => plugin.IsSelectable).Select(ToPluginDto).ToList(),
            DisabledPlugins = snapshot.DisabledPlugins.Select(ToPluginDto).ToList(),
            Voices = snapshot.Voices.Select(voice => new VoiceReminderVoiceDto
            {
                VoiceId = voice.VoiceId,
                SelectionKey = voice.SelectionKey,
                DisplayName = voice.DisplayName,
                Description = voice.Description,
                AssetPath = voice.AssetPath,
                DurationMs = voice.DurationMs,
                CategoryTags = voice.CategoryTags.ToList(),
                PluginId = voice.PluginId,
                PluginDisplayName = voice.PluginDisplayName,
                PluginVersion = voice.PluginVersion,
                PluginStatus = voice.PluginStatus,
                SourceKind = voice.SourceKind,
                IsSelectable = voice.IsSelectable
            }).ToList(),
            Diagnostics = snapshot.Diagnostics.Select(diagnostic => new VoiceReminderPluginDiagnosticDto
            {
                Code = diagnostic.Code,
                Message = diagnostic.Message
            }).ToList()
        };
    }

    /// <summary>
    /// The voice count and selection keys come from the plugin's voices, so disabled plugins report
    /// 0 and an empty list.
    /// </summary>
    private static VoiceReminderPluginPackageDto ToPluginDto(VoiceReminderPluginRuntime plugin)
    {
        return new VoiceReminderPluginPackageDto
        {
            PluginId = plugin.PluginId,
            DisplayName = plugin.DisplayName,
            Version = plugin.Version,
            Description = plugin.Description,
            SourceKind = plugin.SourceKind,
            Status = plugin.Status,
            IsBundled = plugin.IsBundled,
            IsSelectable = plugin.IsSelectable,
            SortOrder = plugin.SortOrder,
            VoiceCount = plugin.Voices.Count,
            MinWebVersion = plugin.MinWebVersion,
            MinApiVersion = plugin.MinApiVersion,
            SelectionKeys = plugin.Voices.Select(voice => voice.SelectionKey).ToList(),
            Diagnostics = plugin.Diagnostics.Select(diagnostic => new VoiceReminderPluginDiagnosticDto
            {
                Code = diagnostic.Code,
                Message = diagnostic.Message
            }).ToList()
        };
    }
}
#pragma warning restore CS1591
