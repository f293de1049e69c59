/*
 * Data shapes for the voice reminder plugin catalog. A mutable manifest voice entry describes
 * input, and a plugin source records where a manifest came from and whether it is bundled. Runtime
 * plugin and voice records, with their diagnostics, are grouped into a catalog snapshot. Options
 * carry directory paths, cache settings and current versions, and their SectionName names a
 * configuration section. Apart from the root paths, the runtime types use required init
 * properties, so every other value must be supplied at construction.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace CalsaBex.Application;

/// <summary>
/// Settable properties default to an empty string or empty list, so a manifest entry that omits a
/// field yields an empty value instead of null.
/// </summary>
public sealed class VoiceReminderManifestVoice
{
    public string VoiceId { get; set; } = string.Empty;

    public string SelectionKey { get; set; } = string.Empty;

    public string DisplayName { get; set; } = string.Empty;

    public string Description { get; set; } = string.Empty;

    public string AssetFile { get; set; } = string.Empty;

    public int DurationMs { get; set; }

    public List<string> CategoryTags { get; set; } = [];
}

/// <summary>
/// Source identity, bundled flag, id hint and manifest are required together. PluginRootPath is the
/// only member that may be left unset.
/// </summary>
public sealed class VoiceReminderPluginSource
{
    public required string SourceKey { get; init; }

    public required string SourceKind { get; init; }

    public required bool IsBundled { get; init; }

    public required string PluginIdHint { get; init; }

    public string? PluginRootPath { get; init; }

    public required VoiceReminderPluginManifest Manifest { get; init; }
}

public sealed class VoiceReminderPluginDiagnostic
{
    public required string Code { get; init; }

    public required string Message { get; init; }
}

/// <summary>
/// Carries the voice's own fields plus its owning plugin's id, display name, version, status and
/// source kind. AssetPath is held alongside AssetFile.
/// </summary>
public sealed class VoiceReminderVoiceRuntime
{
    public required string VoiceId { get; init; }

    public required string SelectionKey { get; init; }

    public required string DisplayName { get; init; }

    public required string Description { get; init; }

    public required string AssetFile { get; init; }

    public required string AssetPath { get; init; }

    public required int DurationMs { get; init; }

    public required IReadOnlyList<string> CategoryTags { get; init; }

    public required string PluginId { get; init; }

    public required string PluginDisplayName { get; init; }

    public required string PluginVersion { get; init; }

    public required string PluginStatus { get; init; }

    public required string SourceKind { get; init; }

    public required bool IsSelectable { get; init; }
}

public sealed class VoiceReminderPluginRuntime
{
    public required string PluginId { get; init; }

    public required string DisplayName { get; init; }

    public required string Version { get; init; }

    public required string Description { get; init; }

    public required string SourceKind { get; init; }

    public required string Status { get; init; }

    public required bool IsBundled { get; init; }

    public required bool IsSelectable { get; init; }

    public required int SortOrder { get; init; }

    public required string MinWebVersion { get; init; }

    public required string MinApiVersion { get; init; }

    public string? PluginRootPath { get; init; }

    public required IReadOnlyList<VoiceReminderPluginDiagnostic> Diagnostics { get; init; }

    public required IReadOnlyList<VoiceReminderVoiceRuntime> Voices { get; init; }
}

/// <summary>
/// Enabled and disabled plugins are kept in separate lists, and the snapshot also has flat voice
/// and diagnostic lists.
/// </summary>
public sealed class VoiceReminderCatalogSnapshot
{
    public required string CatalogVersion { get; init; }

    public required DateTime GeneratedAtUtc { get; init; }

    public required IReadOnlyList<VoiceReminderPluginRuntime> Plugins { get; init; }

    public required IReadOnlyList<VoiceReminderPluginRuntime> DisabledPlugins { get; init; }

    public required IReadOnlyList<VoiceReminderVoiceRuntime> Voices { get; init; }

    public required IReadOnlyList<VoiceReminderPluginDiagnostic> Diagnostics { get; init; }

    /// <summary>
    /// JsonIgnore keeps this lookup out of serialized output. The default is an empty
    /// case-insensitive dictionary, so a snapshot built without it misses on lookup instead of
    /// failing on null. A dictionary supplied at init replaces the default, and its own comparer
    /// then decides case handling.
    /// </summary>
    [JsonIgnore]
    public IReadOnlyDictionary<string, VoiceReminderPluginRuntime> PluginsById { get; init; } =
        new Dictionary<string, VoiceReminderPluginRuntime>(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Follows the same rules as PluginsById, keyed by selection key.
    /// </summary>
    [JsonIgnore]
    public IReadOnlyDictionary<string, VoiceReminderVoiceRuntime> VoicesBySelectionKey { get; init; } =
        new Dictionary<string, VoiceReminderVoiceRuntime>(StringComparer.OrdinalIgnoreCase);
}

/// <summary>
/// The defaults are relative paths, in-memory caching on with a 15-second duration, and empty
/// current version strings.
/// </summary>
public sealed class VoiceReminderPluginOptions
{
    public const string SectionName = "VoiceReminderPlugins";

    public string BundledPluginsDirectoryPath { get; set; } = "./plugins/voice-reminders";

    public string PluginsDirectoryPath { get; set; } = "./data/plugins/voice-reminders";

    public bool EnableInMemoryCache { get; set; } = true;

    public int CacheDurationSeconds { get; set; } = 15;

    public string CurrentApiVersion { get; set; } = string.Empty;

    public string CurrentWebVersion { get; set; } = string.Empty;
}
