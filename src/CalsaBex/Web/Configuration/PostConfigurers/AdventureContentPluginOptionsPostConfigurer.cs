using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using CalsaBex.Application;
using CalsaBex.Application.Contracts.Configuration;

namespace CalsaBex.Web.Configuration.PostConfigurers;

/// <summary>
/// Resolves bundled adventure plugins and mutable plugin directories after all
/// file-based configuration sources are loaded.
/// </summary>
public sealed class AdventureContentPluginOptionsPostConfigurer(
    IConfiguration configuration,
    ILogger<AdventureContentPluginOptionsPostConfigurer> logger)
    : IPostConfigureOptions<AdventureContentPluginOptions>
{
    public void PostConfigure(string? name, AdventureContentPluginOptions options)
    {
        var bundledPluginsDirectoryPath = options.BundledPluginsDirectoryPath;
        // Empty or either conventional relative value is rebased to the bundled folder under the
        // current directory, so both "./plugins" and its subfolder resolve to the same place.
        if (string.IsNullOrWhiteSpace(bundledPluginsDirectoryPath) ||
            string.Equals(bundledPluginsDirectoryPath, "./plugins", StringComparison.OrdinalIgnoreCase) ||
            string.Equals(bundledPluginsDirectoryPath, "./plugins/quavazo-adventures", StringComparison.OrdinalIgnoreCase))
        {
            options.BundledPluginsDirectoryPath = Path.GetFullPath(
                "./plugins/quavazo-adventures",
                Directory.GetCurrentDirectory());
        }
        else if (!Path.IsPathRooted(bundledPluginsDirectoryPath))
        {
            options.BundledPluginsDirectoryPath = Path.GetFullPath(
                bundledPluginsDirectoryPath,
                Directory.GetCurrentDirectory());
        }

        // The mutable plugin directory is derived from DataDir after final config
        // resolution. Do not fall back in runtime services: DataDir, appsettings,
        // and CLI arguments can all contribute to the final value.
        var pluginsDirectoryPath = options.PluginsDirectoryPath;
        if (string.IsNullOrWhiteSpace(pluginsDirectoryPath) ||
            string.Equals(pluginsDirectoryPath, "./data/plugins", StringComparison.OrdinalIgnoreCase) ||
            string.Equals(pluginsDirectoryPath, "./data/plugins/quavazo-adventures", StringComparison.OrdinalIgnoreCase))
        {
            // Derive from the configured data root (ServerData:Home and DataDir), as the other
            // plugin folders do.
            var configuredHome = RuntimePathsOptions.ResolveConfiguredHome(configuration);
            var dataRoot = RuntimePathResolver.ResolveDataRoot(configuredHome, configuration["DataDir"]);
            options.PluginsDirectoryPath = Path.Combine(dataRoot, "plugins", "quavazo-adventures");
        }
        else if (!Path.IsPathRooted(pluginsDirectoryPath))
        {
            options.PluginsDirectoryPath = Path.GetFullPath(
                pluginsDirectoryPath,
                Directory.GetCurrentDirectory());
        }

        // Both folders are created eagerly so later plugin scans never see a missing directory;
        // this throws if a path cannot be created.
        Directory.CreateDirectory(options.BundledPluginsDirectoryPath);
        Directory.CreateDirectory(options.PluginsDirectoryPath);
        logger.LogInformation("Bundled adventure plugin directory configured at {Directory}", options.BundledPluginsDirectoryPath);
        logger.LogInformation("Adventure plugin directory configured at {Directory}", options.PluginsDirectoryPath);

        // Durations below one second, including zero and negatives, are raised to one.
        if (options.CacheDurationSeconds < 1)
        {
            options.CacheDurationSeconds = 1;
        }
    }
}
