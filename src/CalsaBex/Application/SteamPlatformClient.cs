using System.Linq;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using CalsaBex.Application.Options;

namespace CalsaBex.Application;

/// <summary>
/// Reads non-sensitive public player achievement state through the configured Steam Web API identity.
/// </summary>
public sealed class SteamPlatformClient : ISteamPlatformClient
{
    private readonly IOptions<SteamOptions> options;
    private readonly ISteamConfigurationStore configurationStore;
    private readonly ISteamCredentialProtector credentialProtector;
    private readonly ISteamWebApiClient webApiClient;
    private readonly ILogger<SteamPlatformClient> logger;

    /// <summary>
    /// Creates a Steam platform client with sanitized logging.
    /// </summary>
    /// <param name="options">Steam configuration options.</param>
    /// <param name="configurationStore">Runtime Steam configuration store.</param>
    /// <param name="credentialProtector">Steam API key protector.</param>
    /// <param name="webApiClient">Steam Web API client.</param>
    /// <param name="logger">Application logger.</param>
    public SteamPlatformClient(
        IOptions<SteamOptions> options,
        ISteamConfigurationStore configurationStore,
        ISteamCredentialProtector credentialProtector,
        ISteamWebApiClient webApiClient,
        ILogger<SteamPlatformClient> logger)
    {
        this.options = options;
        this.configurationStore = configurationStore;
        this.credentialProtector = credentialProtector;
        this.webApiClient = webApiClient;
        this.logger = logger;
    }

    /// <summary>
    /// Confirms that the runtime Steam configuration can currently observe one achievement as unlocked.
    /// </summary>
    /// <param name="steamAchievementId">Steam achievement API name to confirm.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>A task that completes when the achievement is confirmed unlocked.</returns>
    public async Task UnlockAchievementAsync(string steamAchievementId, CancellationToken cancellationToken = default)
    {
        // Blank or null ids are rejected before any configuration lookup or remote call is made.
        ArgumentException.ThrowIfNullOrWhiteSpace(steamAchievementId);

        // Matching ignores case, so an id differing only in letter case from the returned API name
        // still confirms.
        var achievement = (await GetPlayerAchievementsAsync(cancellationToken))
            .FirstOrDefault(item => string.Equals(item.SteamAchievementId, steamAchievementId, StringComparison.OrdinalIgnoreCase));
        if (achievement == null)
        {
            throw new SteamWebApiException(
                "PCode.Steam.Unavailable",
                "Steam achievement was not returned by the configured app.");
        }

        // Nothing is unlocked here; the method only succeeds when Steam already reports the
        // achievement as achieved.
        if (!achievement.Achieved)
        {
            throw new SteamWebApiException(
                "PCode.Steam.Unavailable",
                "Steam achievement is not unlocked for the configured user.");
        }

        // Only the achievement id is logged, never the key or user id.
        logger.LogInformation(
            "Confirmed Steam achievement {SteamAchievementId} for configured user.",
            steamAchievementId);
    }

    /// <summary>
    /// Reads player achievement state from Steam using the current non-sensitive runtime configuration.
    /// </summary>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>Remote player achievement state.</returns>
    public async Task<IReadOnlyList<SteamRemoteAchievement>> GetPlayerAchievementsAsync(
        CancellationToken cancellationToken = default)
    {
        // The disabled check runs first, so a disabled integration never reads the store or
        // contacts Steam.
        if (!options.Value.Enabled)
        {
            throw new SteamWebApiException(
                "PCode.Steam.Disabled",
                "Steam integration is disabled.");
        }

        var effectiveConfiguration = await ResolveEffectiveConfigurationAsync(cancellationToken);
        return await webApiClient.GetPlayerAchievementsAsync(effectiveConfiguration, cancellationToken);
    }

    private async Task<SteamEffectiveConfiguration> ResolveEffectiveConfigurationAsync(CancellationToken cancellationToken)
    {
        var state = await configurationStore.GetAsync(cancellationToken);
        // Runtime store values win; configured options are used only where the stored value is
        // null.
        var appId = state.SteamAppId ?? options.Value.AppId;
        var steamUserId = state.SteamUserId ?? options.Value.SteamUserId;

        // "is not > 0" treats a null, zero or negative app id as missing.
        if (appId is not > 0
            || string.IsNullOrWhiteSpace(state.ProtectedApiKey)
            || string.IsNullOrWhiteSpace(steamUserId))
        {
            // The log records only which values are missing as booleans, not the values
            // themselves.
            logger.LogInformation(
                "Steam integration metadata is incomplete. Missing app id: {MissingAppId}; missing API key: {MissingApiKey}; missing user id: {MissingUserId}.",
                appId is not > 0,
                string.IsNullOrWhiteSpace(state.ProtectedApiKey),
                string.IsNullOrWhiteSpace(steamUserId));
            throw new SteamWebApiException(
                "PCode.Steam.ConfigIncomplete",
                "Steam app ID, API key, and Steam user ID must be configured.");
        }

        // The key is unprotected only after validation, and the user id is trimmed of surrounding
        // whitespace before use.
        return new SteamEffectiveConfiguration(
            appId.Value,
            credentialProtector.Unprotect(state.ProtectedApiKey),
            steamUserId.Trim());
    }
}
