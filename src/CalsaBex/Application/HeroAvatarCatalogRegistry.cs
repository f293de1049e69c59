/*
 * Holds fixed names, paths and schema versions for hero avatar plugins, and builds the string ids
 * and keys for avatars, bundled plugins, asset URLs and catalog entries.
 */
using System.Collections.Generic;

namespace CalsaBex.Application;

public static class HeroAvatarCatalogRegistry
{
    public const string BundledPluginsDirectoryName = "hero-avatars";
    public const string BundledPluginsRelativePath = "./plugins/hero-avatars";
    public const string FilesystemPluginsRelativePath = "./data/plugins/hero-avatars";
    public const string StateFileName = "state.json";
    public const string DefaultBundledPluginVersion = "1.0.0";

    public const string SchemaVersion = "1.0";
    public const string DlcContentCollectionName = "hero-avatars";
    public const string DlcContentSchemaVersion = "1.0";

    /// <summary>
    /// Lists bundled plugin ids whose content has moved to DLC; lookups in this set ignore case.
    /// </summary>
    private static readonly HashSet<string> DlcMigratedBundledPluginIds = new(StringComparer.OrdinalIgnoreCase)
    {
        "series-archive-130606-line",
        "series-archive-130606-sticker",
        "series-frost",
        "series-royal",
        "series-storm",
    };

    public static string DefaultAvatarId => BuildAvatarId("claude", 0);

    public static string BuildAvatarId(string seriesKey, int zeroBasedIndex)
    {
        // The index is shifted to one-based and padded to at least two digits, so ("frost", 0)
        // gives "hero-avatar:frost-01" and index 99 gives "frost-100".
        return $"hero-avatar:{seriesKey}-{(zeroBasedIndex + 1):00}";
    }

    public static string BuildBundledPluginId(string styleKey)
    {
        return $"series-{styleKey.Trim()}";
    }

    public static string BuildPluginAssetBasePath(string pluginId)
    {
        // The trimmed id is percent-escaped so that characters such as spaces or slashes cannot
        // alter the URL path.
        return $"/hero-avatar-plugins/{Uri.EscapeDataString(pluginId.Trim())}/assets";
    }

    public static string BuildCatalogKey(string pluginId, string sourceKind, string sourceKey)
    {
        // Each part is trimmed and joined with "::", so ("p", " file ", "a") gives "p::file::a".
        return $"{pluginId.Trim()}::{sourceKind.Trim()}::{sourceKey.Trim()}";
    }

    public static bool IsBundledPluginMigratedToDlc(string? pluginId)
    {
        // A null or blank id returns false before any trimming; any other id is trimmed and then
        // checked case-insensitively.
        return !string.IsNullOrWhiteSpace(pluginId)
            && DlcMigratedBundledPluginIds.Contains(pluginId.Trim());
    }
}
