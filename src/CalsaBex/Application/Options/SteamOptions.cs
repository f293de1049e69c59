using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace CalsaBex.Application.Options;

/// <summary>
/// Runtime configuration for Steam stats integration.
/// </summary>
public sealed class SteamOptions
{
    /// <summary>
    /// The configuration section name for Steam runtime settings.
    /// </summary>
    public const string SectionName = "Steam";

    /// <summary>
    /// Environment variable used to override the configured Steam enablement state.
    /// </summary>
    public const string IntegrationEnabledEnvKey = "TALLATIA_STEAM_INTEGRATION_ENABLED";

    /// <summary>
    /// Environment variable used to override the configured Steam achievement-sync enablement state.
    /// </summary>
    public const string AchievementSyncEnabledEnvKey = "TALLATIA_STEAM_ACHIEVEMENT_SYNC_ENABLED";

    /// <summary>
    /// Gets or sets a value indicating whether the Steam integration is enabled.
    /// </summary>
    public bool Enabled { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether achievement sync work is allowed to run.
    /// </summary>
    public bool AchievementSyncEnabled { get; set; }

    /// <summary>
    /// Gets or sets the optional Steam application identifier.
    /// </summary>
    public int? AppId { get; set; }

    /// <summary>
    /// Gets or sets the optional Steam user identifier used for local diagnostics.
    /// </summary>
    public string? SteamUserId { get; set; }

    /// <summary>
    /// Gets or sets the request timeout in seconds for Steam HTTP calls.
    /// </summary>
    public int HttpTimeoutSeconds { get; set; } = 10;

    /// <summary>
    /// Gets or sets the retry count for transient Steam failures.
    /// </summary>
    public int RetryCount { get; set; } = 2;

    /// <summary>
    /// Gets or sets the delay in milliseconds between transient retries.
    /// </summary>
    public int RetryDelayMilliseconds { get; set; } = 250;

    /// <summary>
    /// Gets or sets the cooldown in milliseconds before retrying a throttled request.
    /// </summary>
    public int RateLimitRetryDelayMilliseconds { get; set; } = 1000;

    /// <summary>
    /// Gets or sets the base address of the Steam Web API that the achievement sync reads.
    /// </summary>
    public string WebApiBaseUrl { get; set; } = "https://api.steampowered.com";

    /// <summary>
    /// Attempts to normalize a trimmed configuration value to a boolean.
    /// </summary>
    /// <param name="value">The raw configuration value.</param>
    /// <param name="normalized">The normalized boolean value.</param>
    /// <returns><see langword="true"/> when the value is a supported boolean literal; otherwise, <see langword="false"/>.</returns>
    public static bool TryNormalizeBoolean(string? value, out bool normalized)
    {
        // Matching ignores case and surrounding whitespace, so " TRUE " is accepted. Null, empty,
        // "1" and "yes" all fall to the default branch.
        switch (value?.Trim().ToLowerInvariant())
        {
            case "true":
                normalized = true;
                return true;
            case "false":
                normalized = false;
                return true;
            default:
                // normalized is also false on failure. Callers must use the return value to tell a
                // literal "false" apart from an unrecognized value.
                normalized = false;
                return false;
        }
    }

    /// <summary>
    /// Gets a value indicating whether Steam integration and achievement sync are both active.
    /// </summary>
    /// <returns><see langword="true"/> when Steam integration and achievement sync are enabled; otherwise, <see langword="false"/>.</returns>
    public bool IsAchievementSyncActive()
    {
        // Achievement sync counts only while the integration itself is enabled.
        // AchievementSyncEnabled on its own has no effect.
        return Enabled && AchievementSyncEnabled;
    }
}

/// <summary>
/// Applies environment overrides after all Steam configuration sources have been resolved.
/// </summary>
public sealed class SteamOptionsPostConfigurer(
    IConfiguration configuration,
    ILogger<SteamOptionsPostConfigurer> logger) : IPostConfigureOptions<SteamOptions>
{
    /// <summary>
    /// Applies deterministic Steam toggle overrides from environment variables.
    /// </summary>
    /// <param name="name">The named options instance.</param>
    /// <param name="options">The Steam options instance to update.</param>
    public void PostConfigure(string? name, SteamOptions options)
    {
        // The name is ignored, so these overrides apply to every named instance.
        // Post-configuration runs after binding, so an override wins over the bound value, and
        // each toggle resolves independently.
        options.Enabled = ResolveBoolean(SteamOptions.IntegrationEnabledEnvKey, options.Enabled, nameof(SteamOptions.Enabled));
        options.AchievementSyncEnabled = ResolveBoolean(
            SteamOptions.AchievementSyncEnabledEnvKey,
            options.AchievementSyncEnabled,
            nameof(SteamOptions.AchievementSyncEnabled));
    }

    private bool ResolveBoolean(string envKey, bool currentValue, string optionName)
    {
        // The key is looked up as a top-level configuration key. It takes effect only if some
        // registered source, such as the environment-variable provider, supplies it.
        var rawValue = configuration[envKey];
        if (rawValue is null)
        {
            // Only an absent key keeps the bound value. An empty string is not null, so it goes on
            // to parsing, fails, and disables the option.
            return currentValue;
        }

        if (SteamOptions.TryNormalizeBoolean(rawValue, out var normalized))
        {
            return normalized;
        }

        logger.LogWarning(
            "Ignoring invalid Steam option value for {EnvKey}; {OptionName} resolves disabled.",
            envKey,
            optionName);
        // An unrecognized value disables the option rather than keeping the bound value. A typo
        // such as "yes" therefore turns the feature off.
        return false;
    }
}
