namespace CalsaBex.Application;

/// <summary>
/// Where the Quavazo adventure content plugins live: the bundled folder shipped with the program and
/// the mutable folder under the data directory (both resolved by the web host's post-configurer).
/// </summary>
public sealed class AdventureContentPluginOptions
{
    public const string SectionName = "AdventureContentPlugins";

    public string BundledPluginsDirectoryPath { get; set; } = "./plugins/quavazo-adventures";

    public string PluginsDirectoryPath { get; set; } = "./data/plugins/quavazo-adventures";

    /// <summary>
    /// How long the scanned plugin folders are kept before the folders are read again.
    /// </summary>
    public int CacheDurationSeconds { get; set; } = 15;
}

/// <summary>
/// A plugin file the catalog resolved on disk, inside its plugin's folder.
/// </summary>
public sealed class AdventureContentPluginFileDescriptor
{
    public required string PhysicalPath { get; init; }
}
