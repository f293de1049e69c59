/*
 * Settings for hero avatar plugins under the section named by SectionName. The state store falls
 * back to state.json inside PluginsDirectoryPath when StateFilePath is blank, and the validator
 * requires DlcContentCollectionName.
 */
namespace CalsaBex.Application;

public sealed class HeroAvatarPluginOptions
{
    public const string SectionName = "HeroAvatarPlugins";

    public string BundledPluginsDirectoryPath { get; set; } = "./plugins/hero-avatars";

    public string PluginsDirectoryPath { get; set; } = "./data/plugins/hero-avatars";

    public string? StateFilePath { get; set; }

    public bool EnableInMemoryCache { get; set; } = true;

    public int CacheDurationSeconds { get; set; } = 15;

    public string BundledPluginVersion { get; set; } = "1.0.0";

    public string DlcContentCollectionName { get; set; } = "hero-avatars";

    public string DlcContentSchemaVersion { get; set; } = "1.0";
}
