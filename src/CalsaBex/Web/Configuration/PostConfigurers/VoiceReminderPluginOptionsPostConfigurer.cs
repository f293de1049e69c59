/*
 * Turns the voice reminder plugin options into resolved directories and concrete version strings
 * after binding. Default-valued paths are rebuilt from the program base directory for bundled
 * plugins and from the configured data root for user plugins. Other relative paths are resolved
 * against the program directory and the current directory respectively. Both version fields go
 * through ResolveRuntimeVersion, which tries the configured value, then the entry assembly's
 * informational version, then a fixed fallback. The user plugin directory is created on disk as a
 * side effect.
 */
using Semver;
using System.Reflection;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Options;
using Microsoft.Extensions.Logging;
using CalsaBex.Application;
using CalsaBex.Application.Contracts.Configuration;

namespace CalsaBex.Web.Configuration.PostConfigurers;

/// <summary>
/// Applies default runtime-aware paths for the generic voice reminder plugin store.
/// </summary>
/// <param name="configuration">Configuration root.</param>
/// <param name="logger">Logger.</param>
public sealed class VoiceReminderPluginOptionsPostConfigurer(
    IConfiguration configuration,
    ILogger<VoiceReminderPluginOptionsPostConfigurer> logger)
    : IPostConfigureOptions<VoiceReminderPluginOptions>
{
    private readonly IConfiguration _configuration = configuration;
    private readonly ILogger<VoiceReminderPluginOptionsPostConfigurer> _logger = logger;

    /// <summary>
    /// Normalizes voice reminder plugin directories.
    /// </summary>
    /// <param name="name">Options name.</param>
    /// <param name="options">Options instance.</param>
    public void PostConfigure(string name, VoiceReminderPluginOptions options)
    {
        var bundledPluginsDirectoryPath = options.BundledPluginsDirectoryPath;
        if (RuntimePathResolver.MatchesDefaultPath(
                bundledPluginsDirectoryPath,
                "./plugins/voice-reminders"))
        {
            options.BundledPluginsDirectoryPath = RuntimePathResolver.ResolveProgramPath(
                "./plugins/voice-reminders",
                AppContext.BaseDirectory);
        }
        else if (!Path.IsPathRooted(bundledPluginsDirectoryPath))
        {
            options.BundledPluginsDirectoryPath = RuntimePathResolver.ResolveProgramPath(
                bundledPluginsDirectoryPath,
                AppContext.BaseDirectory);
        }

        var pluginsDirectoryPath = options.PluginsDirectoryPath;
        if (RuntimePathResolver.MatchesDefaultPath(
                pluginsDirectoryPath,
                "./data/plugins/voice-reminders"))
        {
            // The default user plugin path becomes the data root plus plugins/voice-reminders
            // instead of being resolved against the program directory, so user plugins sit with
            // other runtime data.
            var configuredHome = RuntimePathsOptions.ResolveConfiguredHome(_configuration);
            var dataRoot = RuntimePathResolver.ResolveDataRoot(
                configuredHome,
                _configuration["DataDir"],
                null);
            options.PluginsDirectoryPath = Path.Combine(dataRoot, "plugins", "voice-reminders");
        }
        else if (!Path.IsPathRooted(pluginsDirectoryPath))
        {
            // Unlike the bundled path, a custom relative path here is resolved from the current
            // directory, not AppContext.BaseDirectory; rooted paths are kept as given.
            options.PluginsDirectoryPath = RuntimePathResolver.ResolvePathFromCurrentDirectory(
                pluginsDirectoryPath);
        }

        options.CurrentApiVersion = ResolveRuntimeVersion(options.CurrentApiVersion);
        options.CurrentWebVersion = ResolveRuntimeVersion(options.CurrentWebVersion);

        // Only the user plugin directory is created here; the bundled directory is not.
        Directory.CreateDirectory(options.PluginsDirectoryPath);

        _logger.LogInformation(
            "Bundled voice reminder plugin directory configured at {Directory}",
            options.BundledPluginsDirectoryPath);

        _logger.LogInformation(
            "Voice reminder plugin directory configured at {Directory}",
            options.PluginsDirectoryPath);

        // Clamps the cache duration to at least one second, so 0 or -30 both become 1.
        if (options.CacheDurationSeconds < 1)
        {
            options.CacheDurationSeconds = 1;
        }
    }

    private static string ResolveRuntimeVersion(string configuredVersion)
    {
        if (TryNormalizeVersion(configuredVersion, out var normalizedVersion))
        {
            return normalizedVersion;
        }

        // GetEntryAssembly can return null when there is no managed entry point, so this class's
        // own assembly is used in that case.
        var assembly = Assembly.GetEntryAssembly() ?? typeof(VoiceReminderPluginOptionsPostConfigurer).Assembly;
        var informationalVersion = assembly
            .GetCustomAttribute<AssemblyInformationalVersionAttribute>()?
            .InformationalVersion;
        if (TryNormalizeVersion(informationalVersion, out normalizedVersion))
        {
            return normalizedVersion;
        }

        // Reached only when neither the configured value nor the assembly version parses.
        return "0.1.0";
    }

    private static bool TryNormalizeVersion(string? value, out string normalized)
    {
        var raw = (value ?? string.Empty).Trim();
        if (string.IsNullOrWhiteSpace(raw))
        {
            normalized = string.Empty;
            return false;
        }

        // Drops build metadata after the first '+', e.g. 1.4.2+abc123 becomes 1.4.2, then parses
        // leniently and returns the canonical SemVer string.
        var versionToken = raw.Split('+', 2)[0];
        if (SemVersion.TryParse(
                versionToken,
                SemVersionStyles.Any,
                out var parsedVersion))
        {
            normalized = parsedVersion.ToString();
            return true;
        }

        normalized = string.Empty;
        return false;
    }
}
