/*
 * Turns hero-avatar plugin paths into absolute ones and fills the state-file default. Bundled
 * plugins resolve against the program's base directory. The writable plugin folder resolves
 * against the data root when it holds a default value, and against the current directory
 * otherwise. Relative state-file paths also resolve against the current directory. The steps must
 * run in this order because the state-file default is built from the already resolved plugin
 * folder. The writable folder is then created and all three paths are logged.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Options;
using CalsaBex.Application;
using CalsaBex.Application.Contracts.Configuration;

namespace CalsaBex.Web.Configuration.PostConfigurers;

/// <summary>
/// Resolves plugin directories using <see cref="AppContext.BaseDirectory"/> so bundled and
/// managed plugin paths stay independent of the process working directory.
/// </summary>
public sealed class HeroAvatarPluginOptionsPostConfigurer : IPostConfigureOptions<HeroAvatarPluginOptions>
{
    private readonly IConfiguration _configuration;
    private readonly ILogger<HeroAvatarPluginOptionsPostConfigurer> _logger;

    public HeroAvatarPluginOptionsPostConfigurer(
        IConfiguration configuration,
        ILogger<HeroAvatarPluginOptionsPostConfigurer> logger)
    {
        _configuration = configuration;
        _logger = logger;
    }

    public void PostConfigure(string? name, HeroAvatarPluginOptions options)
    {
        var bundledPluginsDirectory = options.BundledPluginsDirectoryPath;
        // Either default spelling maps to the same plugins/hero-avatars folder under the base
        // directory. Other relative paths are also based there, and rooted paths are kept.
        if (RuntimePathResolver.MatchesDefaultPath(
                bundledPluginsDirectory,
                "./plugins",
                "./plugins/hero-avatars"))
        {
            options.BundledPluginsDirectoryPath = RuntimePathResolver.ResolveProgramPath(
                "./plugins/hero-avatars",
                AppContext.BaseDirectory);
        }
        else if (!Path.IsPathRooted(bundledPluginsDirectory))
        {
            options.BundledPluginsDirectoryPath = RuntimePathResolver.ResolveProgramPath(
                bundledPluginsDirectory,
                AppContext.BaseDirectory);
        }

        var pluginsDirectory = options.PluginsDirectoryPath;
        // For example, "./data/plugins" with a data root of /srv/app/data becomes
        // /srv/app/data/plugins/hero-avatars.
        if (RuntimePathResolver.MatchesDefaultPath(
                pluginsDirectory,
                "./data/plugins",
                "./data/plugins/hero-avatars"))
        {
            // Derive from the configured data root.
            var configuredHome = RuntimePathsOptions.ResolveConfiguredHome(_configuration);
            var dataRoot = RuntimePathResolver.ResolveDataRoot(configuredHome, _configuration["DataDir"]);
            options.PluginsDirectoryPath = Path.Combine(dataRoot, "plugins", "hero-avatars");
        }
        else if (!Path.IsPathRooted(pluginsDirectory))
        {
            // Unlike the bundled path, a custom relative plugin path is resolved against the
            // current directory.
            options.PluginsDirectoryPath = RuntimePathResolver.ResolvePathFromCurrentDirectory(pluginsDirectory);
        }

        var stateFilePath = options.StateFilePath;
        if (string.IsNullOrWhiteSpace(stateFilePath))
        {
            // A blank state file goes inside the plugin folder resolved above, for example
            // …/hero-avatars/state.json.
            options.StateFilePath = Path.Combine(options.PluginsDirectoryPath, "state.json");
        }
        else if (!Path.IsPathRooted(stateFilePath))
        {
            options.StateFilePath = RuntimePathResolver.ResolvePathFromCurrentDirectory(stateFilePath);
        }

        // Only the writable plugin folder is created; the bundled folder is expected to exist.
        Directory.CreateDirectory(options.PluginsDirectoryPath);
        _logger.LogInformation(
            "Bundled hero avatar plugin directory configured at {Directory}",
            options.BundledPluginsDirectoryPath);
        _logger.LogInformation(
            "Hero avatar plugin directory configured at {Directory}",
            options.PluginsDirectoryPath);
        _logger.LogInformation(
            "Hero avatar plugin state file configured at {Path}",
            options.StateFilePath);

        // A value of zero or below becomes 1 second, so the cache never has a non-positive
        // lifetime.
        if (options.CacheDurationSeconds < 1)
        {
            options.CacheDurationSeconds = 1;
        }
    }
}
