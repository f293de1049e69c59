/*
 * Data shapes for hero avatar plugins. The manifest types hold what a plugin declares, and
 * HeroAvatarPluginSource pairs a manifest with the metadata resolved by its provider. The runtime
 * types carry flattened plugin, style pack and entry data, gathered into
 * HeroAvatarCatalogSnapshot. Manifest strings default to empty, so the validator's blank checks
 * see an empty string rather than null when a value is never set. The validator reads the manifest
 * and source types and produces HeroAvatarPluginDiagnostic values, the same type
 * HeroAvatarPluginRuntime lists.
 */
using System.Text.Json.Serialization;

namespace CalsaBex.Application;

public sealed class HeroAvatarPluginManifest
{
    public string SchemaVersion { get; set; } = string.Empty;

    public string PluginId { get; set; } = string.Empty;

    public string DisplayName { get; set; } = string.Empty;

    public string Version { get; set; } = string.Empty;

    public string Description { get; set; } = string.Empty;

    public string SourceKind { get; set; } = string.Empty;

    /// <summary>
    /// Null is reported for sources of kind "dlc"; other sources never read it.
    /// </summary>
    public HeroAvatarPluginDlcCompatibility? DlcCompatibility { get; set; }

    /// <summary>
    /// Must hold at least one pack, and each pack's StyleKey must be unique ignoring case and
    /// surrounding whitespace.
    /// </summary>
    public List<HeroAvatarStylePackManifest> StylePacks { get; set; } = [];
}

public sealed class HeroAvatarPluginDlcCompatibility
{
    public string RequiredDlcId { get; set; } = string.Empty;

    /// <summary>
    /// Matched, ignoring case, against the DlcContentCollectionName option, not against the source.
    /// </summary>
    public string RequiredCollectionName { get; set; } = string.Empty;

    public string RequiredSchemaVersion { get; set; } = string.Empty;

    /// <summary>
    /// When blank, no version comparison is made. Otherwise it and the runtime DlcVersion must both
    /// parse as semantic versions.
    /// </summary>
    public string? MinDlcVersion { get; set; }
}

public sealed class HeroAvatarStylePackManifest
{
    public string StyleKey { get; set; } = string.Empty;

    public string Label { get; set; } = string.Empty;

    public string Summary { get; set; } = string.Empty;

    /// <summary>
    /// Must be "palette" or "profession", ignoring case.
    /// </summary>
    public string VariantType { get; set; } = string.Empty;

    public bool IsFeatured { get; set; }

    public string? AssetBasePath { get; set; }

    /// <summary>
    /// Must number 1 through N exactly once, with N between 1 and 12.
    /// </summary>
    public List<HeroAvatarSlotManifest> Slots { get; set; } = [];
}

public sealed class HeroAvatarSlotManifest
{
    /// <summary>
    /// Must be between 1 and 12 and unique within its pack.
    /// </summary>
    public int Slot { get; set; }

    public string VariantKey { get; set; } = string.Empty;

    public string VariantLabel { get; set; } = string.Empty;

    public string Accent { get; set; } = string.Empty;

    /// <summary>
    /// Used as the 512 path only when AssetFilesBySize has no usable 512 entry. The path is
    /// relative to the plugin's assets directory and must pass the AVIF format check.
    /// </summary>
    public string AssetFile { get; set; } = string.Empty;

    /// <summary>
    /// Only keys 64, 128 and 512 with non-blank values count; other sizes are ignored without a
    /// diagnostic.
    /// </summary>
    public Dictionary<int, string> AssetFilesBySize { get; set; } = [];

    public string Alt { get; set; } = string.Empty;
}

public sealed class HeroAvatarPluginSource
{
    public required string CatalogKey { get; init; }

    public required string SourceKey { get; init; }

    /// <summary>
    /// A value of "dlc", ignoring case, turns on the DLC compatibility checks, and the manifest's
    /// SourceKind must equal this value.
    /// </summary>
    public required string SourceKind { get; init; }

    /// <summary>
    /// Bundled sources must supply sizes 64, 128 and 512 for every slot; other sources need only
    /// 512.
    /// </summary>
    public required bool IsBundled { get; init; }

    public required string PluginIdHint { get; init; }

    /// <summary>
    /// When set, declared assets must exist under its assets subdirectory; when null or blank, the
    /// existence check is skipped.
    /// </summary>
    public string? PluginRootPath { get; init; }

    /// <summary>
    /// Compared with the manifest's RequiredDlcId, and a blank value yields dlc-id-missing for DLC
    /// sources.
    /// </summary>
    public string? DlcId { get; init; }

    public string? DlcDisplayName { get; init; }

    /// <summary>
    /// The value "0.0.0-dev" skips the minimum-version check.
    /// </summary>
    public string? DlcVersion { get; init; }

    public string? DlcLifecycleState { get; init; }

    public string? DlcHostEnablementState { get; init; }

    public string? DlcFailureReason { get; init; }

    /// <summary>
    /// Compared with RequiredSchemaVersion ignoring case, and a blank value is reported as missing.
    /// </summary>
    public string? DlcContentSchemaVersion { get; init; }

    public bool CanToggle { get; init; }

    public required HeroAvatarPluginManifest Manifest { get; init; }
}

public sealed class HeroAvatarPluginDiagnostic
{
    /// <summary>
    /// Short hyphenated identifier such as "slot-duplicate"; Message holds the readable text.
    /// </summary>
    public required string Code { get; init; }

    public required string Message { get; init; }
}

public sealed class HeroAvatarPluginRuntime
{
    public required string CatalogKey { get; init; }

    public required string PluginId { get; init; }

    public required string DisplayName { get; init; }

    public required string Version { get; init; }

    public required string Description { get; init; }

    public required string SourceKind { get; init; }

    public required string Status { get; init; }

    public required bool IsBundled { get; init; }

    public required bool IsSelectable { get; init; }

    public required bool IsEnabled { get; init; }

    public required bool CanToggle { get; init; }

    public required int SortOrder { get; init; }

    public string? PluginRootPath { get; init; }

    public string? DlcId { get; init; }

    public string? DlcDisplayName { get; init; }

    public string? DlcVersion { get; init; }

    public string? DlcLifecycleState { get; init; }

    public string? EnablementState { get; init; }

    public required IReadOnlyList<HeroAvatarPluginDiagnostic> Diagnostics { get; init; }

    public required IReadOnlyList<HeroAvatarStylePackRuntime> StylePacks { get; init; }
}

public sealed class HeroAvatarStylePackRuntime
{
    public required string Key { get; init; }

    public required string Label { get; init; }

    public required string Summary { get; init; }

    public required string VariantType { get; init; }

    public required string PluginCatalogKey { get; init; }

    public required string PluginId { get; init; }

    public required string PluginDisplayName { get; init; }

    public required string PluginVersion { get; init; }

    public required string PluginStatus { get; init; }

    public required string PluginSourceKind { get; init; }

    public string? DlcId { get; init; }

    public string? DlcDisplayName { get; init; }

    public string? DlcVersion { get; init; }

    public string? DlcLifecycleState { get; init; }

    public string? PluginEnablementState { get; init; }

    public required bool IsSelectable { get; init; }

    public required bool IsFeatured { get; init; }

    public string? AssetBasePath { get; init; }

    public required IReadOnlyList<HeroAvatarManifestEntryRuntime> Entries { get; init; }
}

public sealed class HeroAvatarManifestEntryRuntime
{
    public required string Id { get; init; }

    public required string AssetPath { get; init; }

    public required string DefaultAssetPath { get; init; }

    public required int DefaultSize { get; init; }

    public required IReadOnlyList<int> AvailableSizes { get; init; }

    public required IReadOnlyDictionary<int, string> AssetPathsBySize { get; init; }

    public required string StyleKey { get; init; }

    public required string StyleLabel { get; init; }

    public required string StyleSummary { get; init; }

    public required string VariantKey { get; init; }

    public required string VariantLabel { get; init; }

    public required string Accent { get; init; }

    public required int Slot { get; init; }

    public required int Order { get; init; }

    public required string Alt { get; init; }

    public required string PluginCatalogKey { get; init; }

    public required string PluginId { get; init; }

    public required string PluginDisplayName { get; init; }

    public required string PluginVersion { get; init; }

    public required string PluginStatus { get; init; }

    public required string PluginSourceKind { get; init; }

    public string? DlcId { get; init; }

    public string? DlcDisplayName { get; init; }

    public string? DlcVersion { get; init; }

    public string? DlcLifecycleState { get; init; }

    public string? PluginEnablementState { get; init; }

    public required bool IsSelectable { get; init; }
}

public sealed class HeroAvatarCatalogSnapshot
{
    public required string CatalogVersion { get; init; }

    public required DateTime GeneratedAtUtc { get; init; }

    public required string DefaultAvatarId { get; init; }

    public required IReadOnlyList<string> FeaturedStyleKeys { get; init; }

    public required IReadOnlyList<HeroAvatarPluginRuntime> Plugins { get; init; }

    public required IReadOnlyList<HeroAvatarPluginRuntime> DisabledPlugins { get; init; }

    public required IReadOnlyList<HeroAvatarStylePackRuntime> StylePacks { get; init; }

    public required IReadOnlyList<HeroAvatarManifestEntryRuntime> Entries { get; init; }

    /// <summary>
    /// The three lookup maps are left out of JSON output. They default to empty maps that ignore
    /// key case, and a value supplied at initialisation replaces that default along with its
    /// comparer.
    /// </summary>
    [JsonIgnore]
    public IReadOnlyDictionary<string, HeroAvatarPluginRuntime> PluginsById { get; init; }
        = new Dictionary<string, HeroAvatarPluginRuntime>(StringComparer.OrdinalIgnoreCase);

    [JsonIgnore]
    public IReadOnlyDictionary<string, HeroAvatarStylePackRuntime> StylePacksByKey { get; init; }
        = new Dictionary<string, HeroAvatarStylePackRuntime>(StringComparer.OrdinalIgnoreCase);

    [JsonIgnore]
    public IReadOnlyDictionary<string, HeroAvatarManifestEntryRuntime> EntriesById { get; init; }
        = new Dictionary<string, HeroAvatarManifestEntryRuntime>(StringComparer.OrdinalIgnoreCase);
}
