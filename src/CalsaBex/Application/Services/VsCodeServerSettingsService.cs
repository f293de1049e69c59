/*
 * Reads and writes code-server settings held by the system configuration grain and merges them
 * with the server-side VsCodeServerOptions. ResolveSettings does the merge. When the options lock
 * the source, the options decide enablement, host, port, auth mode and secret. Otherwise persisted
 * values win and the options fill the gaps. GetSettingsAsync and GetResolvedSettingsAsync read the
 * stored snapshot and resolve it. UpdateSettingsAsync resolves the current snapshot first and, if
 * it is locked, saves only the language. If not, it saves a full new snapshot and rebuilds the
 * stored runtime status from the manager's descriptor. BuildResponse and MapRuntime turn the
 * results into DTOs, and MapRuntime prefers stored runtime values over descriptor values.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Orleans;
using CalsaBex.Application.Contracts.Configuration;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.DomainServices;
using CalsaBex.Orleans;
using Volo.Abp;
using Volo.Abp.Application.Services;

namespace CalsaBex.Application.Services;

/// <summary>
/// Manages VSCode Server persisted settings and runtime status for the backend.
/// </summary>
public sealed class VsCodeServerSettingsService
{
    private readonly IGrainFactory _grainFactory;
    private readonly VsCodeServerManager _vsCodeServerManager;
    private readonly VsCodeServerOptions _options;
    /// <summary>
    /// CreateLockedBootstrapException uses this message for every locked source except
    /// "local-dev-managed".
    /// </summary>
    private const string LockedBootstrapUpdateMessage = "Code Server base configuration is locked by server configuration. Update the server-side VsCodeServer options instead of editing enablement, host, port, auth mode, or secret here.";
    private const string LockedLocalDevManagedUpdateMessage = "Local dev managed Code Server settings are locked by `npm run start:api`. Update the local startup workflow instead of editing enablement, host, port, auth mode, or secret here.";

    public VsCodeServerSettingsService(
        IGrainFactory grainFactory,
        IOptions<VsCodeServerOptions> options,
        VsCodeServerManager vsCodeServerManager)
    {
        _grainFactory = grainFactory;
        _vsCodeServerManager = vsCodeServerManager;
        _options = options.Value;
    }

    /// <summary>
    /// Gets the current VSCode Server settings and runtime status.
    /// </summary>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns>The response.</returns>
    public async Task<VsCodeServerSettingsResponseDto> GetSettingsAsync(CancellationToken cancellationToken = default)
    {
        var grain = _grainFactory.GetSystemConfigurationGrain();
        var settingsSnapshot = await grain.GetVsCodeServerSettingsAsync();
        // This is the runtime status as last stored. MapRuntime fills any null field from the
        // descriptor, which is computed fresh from the resolved settings.
        var runtimeSnapshot = await grain.GetVsCodeServerRuntimeStatusAsync();
        var resolvedSettings = ResolveSettings(settingsSnapshot);
        var descriptor = _vsCodeServerManager.Describe(resolvedSettings);

        return BuildResponse(settingsSnapshot, runtimeSnapshot, resolvedSettings, descriptor);
    }

    /// <summary>
    /// Updates the persisted VSCode Server settings and re-validates runtime status immediately.
    /// </summary>
    /// <param name="input">The input.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns>The response.</returns>
    public async Task<VsCodeServerSettingsResponseDto> UpdateSettingsAsync(
        UpdateVsCodeServerSettingsDto input,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(input);

        // The language is normalized before the lock check because it is the only field that both
        // the locked and the unlocked path save from the input.
        var normalizedLanguage = FrontendConfigLanguageRules.NormalizeAiPreference(input.Language);

        var grain = _grainFactory.GetSystemConfigurationGrain();
        var currentSnapshot = await grain.GetVsCodeServerSettingsAsync();
        var currentResolvedSettings = ResolveSettings(currentSnapshot);

        // SourceLocked is true when the options lock the source or when the persisted snapshot
        // carries the lock flag (see ResolveSettings). Either one sends the update down the
        // language-only path.
        if (currentResolvedSettings.CodeServer.SourceLocked)
        {
            ValidateLockedBootstrapUpdate(input, currentResolvedSettings);

            // Copying the current snapshot keeps every other persisted field, including the lock
            // flag and the secret, and changes only Language and UpdatedAtUtc. The stored runtime
            // status is read again here, not rebuilt.
            var lockedSnapshot = CloneSnapshot(currentSnapshot);
            lockedSnapshot.Language = normalizedLanguage;
            lockedSnapshot.UpdatedAtUtc = DateTimeOffset.UtcNow;

            await grain.SetVsCodeServerSettingsAsync(lockedSnapshot);
            var lockedRuntimeSnapshot = await grain.GetVsCodeServerRuntimeStatusAsync();
            var lockedResolvedSettings = ResolveSettings(lockedSnapshot);
            var lockedDescriptor = _vsCodeServerManager.Describe(lockedResolvedSettings);
            return BuildResponse(lockedSnapshot, lockedRuntimeSnapshot, lockedResolvedSettings, lockedDescriptor);
        }

        var normalizedAuthMode = NormalizeAuthMode(input.CodeServer.AuthMode);
        var normalizedSecret = NormalizeOptionalSecret(input.CodeServer.Secret);
        // A blank incoming secret keeps the existing one. For example, auth "token" with an empty
        // secret and a stored secret gives CodeServerHasSecret true, reuses the stored secret and
        // keeps its previous source. Auth "none" clears the secret and its source in every case.
        var hasSecret = normalizedAuthMode != "none" &&
                        (normalizedSecret != null || currentSnapshot.CodeServerHasSecret);
        // NormalizeHost and NormalizePort throw a UserFriendlyException before anything is
        // written, so invalid input leaves the stored snapshot unchanged. The new snapshot marks
        // itself "persisted" and unlocked.
        var settingsSnapshot = new VsCodeServerSettingsSnapshot
        {
            Enabled = input.Enabled,
            Language = normalizedLanguage,
            CodeServerHost = NormalizeHost(input.CodeServer.Host),
            CodeServerPort = NormalizePort(input.CodeServer.Port),
            CodeServerAuthMode = normalizedAuthMode,
            CodeServerSecret = normalizedAuthMode == "none" ? null : normalizedSecret ?? currentSnapshot.CodeServerSecret,
            CodeServerHasSecret = hasSecret,
            CodeServerSecretSource = normalizedAuthMode == "none"
                ? null
                : normalizedSecret != null
                    ? "persisted"
                    : currentSnapshot.CodeServerSecretSource,
            CodeServerSource = "persisted",
            CodeServerSourceLocked = false,
            UpdatedAtUtc = DateTimeOffset.UtcNow
        };

        await grain.SetVsCodeServerSettingsAsync(settingsSnapshot);

        // In this path neither the options nor the old snapshot were locked, so resolution takes
        // host, port and auth mode from the snapshot just written, with the options supplying only
        // missing values.
        var resolvedSettings = ResolveSettings(settingsSnapshot);
        var descriptor = _vsCodeServerManager.Describe(resolvedSettings);
        // Both ConfiguredPort and EffectivePort take the descriptor port. Writing this snapshot
        // replaces the previously stored runtime status, including any earlier LastError.
        var runtimeSnapshot = new VsCodeServerRuntimeSnapshot
        {
            Status = descriptor.Status,
            ActiveCapabilities = descriptor.Capabilities.ToArray(),
            Host = descriptor.Host,
            ConfiguredPort = descriptor.Port,
            EffectivePort = descriptor.Port,
            BaseUrl = descriptor.BaseUrl,
            AuthMode = descriptor.AuthMode,
            Source = descriptor.Source,
            SourceLocked = descriptor.SourceLocked,
            HasSecret = descriptor.HasSecret,
            SecretSource = descriptor.SecretSource,
            StatusMessage = descriptor.StatusMessage,
            LastError = descriptor.LastError,
            LastAttemptedAtUtc = DateTimeOffset.UtcNow
        };

        await grain.SetVsCodeServerRuntimeStatusAsync(runtimeSnapshot);

        return BuildResponse(settingsSnapshot, runtimeSnapshot, resolvedSettings, descriptor);
    }

    /// <summary>
    /// Gets the resolved runtime settings after apply defaults.
    /// </summary>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns>The resolved settings.</returns>
    public async Task<VsCodeServerResolvedSettings> GetResolvedSettingsAsync(
        CancellationToken cancellationToken = default)
    {
        var grain = _grainFactory.GetSystemConfigurationGrain();
        var settingsSnapshot = await grain.GetVsCodeServerSettingsAsync();
        return ResolveSettings(settingsSnapshot);
    }

    /// <summary>
    /// Resolves the language that should be passed to VSCode Server on the next launch.
    /// </summary>
    /// <param name="configuredLanguage">The configured language.</param>
    /// <param name="currentInterfaceLanguage">The backend's current interface language.</param>
    /// <returns>The normalized language.</returns>
    public string ResolveLaunchLanguage(string configuredLanguage, string currentInterfaceLanguage)
    {
        // A null interface language falls back to "zh-CN" before the effective language is chosen.
        return FrontendConfigLanguageRules.ResolveEffectiveAiLanguage(
            FrontendConfigLanguageRules.NormalizeAiPreference(configuredLanguage),
            currentInterfaceLanguage ?? "zh-CN");
    }

    private VsCodeServerSettingsResponseDto BuildResponse(
        VsCodeServerSettingsSnapshot settingsSnapshot,
        VsCodeServerRuntimeSnapshot runtimeSnapshot,
        VsCodeServerResolvedSettings resolvedSettings,
        CodeServerRuntimeDescriptor descriptor)
    {
        // The settings part comes from the resolved values, so the secret itself is never
        // returned, only HasSecret and SecretSource. UpdatedAtUtc is the one field taken from the
        // raw snapshot.
        return new VsCodeServerSettingsResponseDto
        {
            Settings = new VsCodeServerSettingsDto
            {
                Enabled = resolvedSettings.Enabled,
                Language = resolvedSettings.Language,
                CodeServer = new VsCodeServerImplementationSettingsDto
                {
                    Host = resolvedSettings.CodeServer.Host,
                    Port = resolvedSettings.CodeServer.Port,
                    AuthMode = resolvedSettings.CodeServer.AuthMode,
                    Source = resolvedSettings.CodeServer.Source,
                    SourceLocked = resolvedSettings.CodeServer.SourceLocked,
                    HasSecret = resolvedSettings.CodeServer.HasSecret,
                    SecretSource = resolvedSettings.CodeServer.SecretSource
                },
                UpdatedAtUtc = settingsSnapshot.UpdatedAtUtc
            },
            Runtime = MapRuntime(runtimeSnapshot, descriptor)
        };
    }

    /// <summary>
    /// The values that win depend only on _options.SourceLocked. Example: unlocked options with
    /// Host "localhost" and Port 8080, and a snapshot with port 9000 but no host or auth mode,
    /// resolve to localhost:9000 with the options' auth mode. Because a port is stored, Source
    /// becomes the persisted source. Only when host, port and auth mode are all empty does Source
    /// fall back to the options source.
    /// </summary>
    private VsCodeServerResolvedSettings ResolveSettings(VsCodeServerSettingsSnapshot snapshot)
    {
        var optionsSource = NormalizeSource(_options.Source);
        var persistedSource = NormalizeSource(snapshot.CodeServerSource);
        var sourceLocked = _options.SourceLocked;
        var resolvedHost = sourceLocked
            ? NormalizeHost(_options.Host)
            : ResolveHost(snapshot.CodeServerHost, _options.Host);
        var resolvedPort = sourceLocked
            ? NormalizePort(_options.Port)
            : ResolvePort(snapshot.CodeServerPort, _options.Port);
        var resolvedAuthMode = sourceLocked
            ? NormalizeAuthMode(_options.AuthMode)
            : NormalizeAuthMode(snapshot.CodeServerAuthMode ?? _options.AuthMode);
        var resolvedSecret = sourceLocked
            ? NormalizeOptionalSecret(_options.Secret)
            : NormalizeOptionalSecret(snapshot.CodeServerSecret) ?? NormalizeOptionalSecret(_options.Secret);
        // The secret source comes from the options when locked. Otherwise it comes from the
        // snapshot when it has a secret, then from the options when they hold a secret, and is
        // null when there is none. An empty source string falls back to "bootstrap" or
        // "persisted".
        var resolvedSecretSource = sourceLocked
            ? NormalizeSecretSource(_options.SecretSource, "bootstrap")
            : snapshot.CodeServerHasSecret
                ? NormalizeSecretSource(snapshot.CodeServerSecretSource, "persisted")
                : NormalizeOptionalSecret(_options.Secret) != null
                    ? NormalizeSecretSource(_options.SecretSource, "bootstrap")
                    : null;
        // A secret still resolves when auth is "none", but HasSecret reports false in that case.
        var hasSecret = resolvedAuthMode != "none" && resolvedSecret != null;
        var fallbackSource = sourceLocked
            ? optionsSource
            : string.IsNullOrWhiteSpace(snapshot.CodeServerHost) &&
              !snapshot.CodeServerPort.HasValue &&
              string.IsNullOrWhiteSpace(snapshot.CodeServerAuthMode)
                ? optionsSource
                : persistedSource;

        return new VsCodeServerResolvedSettings
        {
            Enabled = sourceLocked ? _options.Enabled : snapshot.Enabled ?? _options.Enabled,
            Language = FrontendConfigLanguageRules.NormalizeAiPreference(snapshot.Language),
            CodeServer = new VsCodeServerImplementationResolvedSettings
            {
                ImplementationId = "code-server",
                Host = resolvedHost,
                Port = resolvedPort,
                AuthMode = resolvedAuthMode,
                Secret = resolvedSecret,
                HasSecret = hasSecret,
                SecretSource = resolvedSecretSource,
                Source = fallbackSource,
                SourceLocked = sourceLocked || snapshot.CodeServerSourceLocked
            }
        };
    }

    /// <summary>
    /// The status is the enum name in lower case. Stored capabilities are used only when non-empty;
    /// otherwise the descriptor's capabilities are used. The boolean flags are true if either side
    /// is true. LastError is cleared whenever the descriptor reports Configured. StatusMessage
    /// always comes from the descriptor.
    /// </summary>
    public static VsCodeServerRuntimeStatusDto MapRuntime(
        VsCodeServerRuntimeSnapshot runtimeSnapshot,
        CodeServerRuntimeDescriptor descriptor)
    {
        return new VsCodeServerRuntimeStatusDto
        {
            Status = runtimeSnapshot.Status.ToString().ToLowerInvariant(),
            ActiveCapabilities = (runtimeSnapshot.ActiveCapabilities?.Length ?? 0) > 0
                ? runtimeSnapshot.ActiveCapabilities!.ToList()
                : descriptor.Capabilities.ToList(),
            Host = runtimeSnapshot.Host ?? descriptor.Host,
            ConfiguredPort = runtimeSnapshot.ConfiguredPort ?? descriptor.Port,
            EffectivePort = runtimeSnapshot.EffectivePort ?? descriptor.Port,
            BaseUrl = runtimeSnapshot.BaseUrl ?? descriptor.BaseUrl,
            AuthMode = runtimeSnapshot.AuthMode ?? descriptor.AuthMode,
            Source = runtimeSnapshot.Source ?? descriptor.Source,
            SourceLocked = runtimeSnapshot.SourceLocked || descriptor.SourceLocked,
            HasSecret = runtimeSnapshot.HasSecret || descriptor.HasSecret,
            SecretSource = runtimeSnapshot.SecretSource ?? descriptor.SecretSource,
            LastAttemptedAtUtc = runtimeSnapshot.LastAttemptedAtUtc,
            LastError = descriptor.Status == VsCodeServerRuntimeStatusKind.Configured
                ? null
                : runtimeSnapshot.LastError ?? descriptor.LastError,
            StatusMessage = descriptor.StatusMessage
        };
    }

    /// <summary>
    /// Copies the snapshot field by field, so the locked update can change the language and
    /// timestamp on the copy before saving it.
    /// </summary>
    private static VsCodeServerSettingsSnapshot CloneSnapshot(VsCodeServerSettingsSnapshot snapshot)
    {
        return new VsCodeServerSettingsSnapshot
        {
            Enabled = snapshot.Enabled,
            Language = snapshot.Language,
            CodeServerHost = snapshot.CodeServerHost,
            CodeServerPort = snapshot.CodeServerPort,
            CodeServerAuthMode = snapshot.CodeServerAuthMode,
            CodeServerSecret = snapshot.CodeServerSecret,
            CodeServerHasSecret = snapshot.CodeServerHasSecret,
            CodeServerSecretSource = snapshot.CodeServerSecretSource,
            CodeServerSource = snapshot.CodeServerSource,
            CodeServerSourceLocked = snapshot.CodeServerSourceLocked,
            UpdatedAtUtc = snapshot.UpdatedAtUtc
        };
    }

    /// <summary>
    /// A whitespace snapshot host falls back to the default. The default is validated too, so an
    /// empty host in the options throws instead of resolving.
    /// </summary>
    private static string ResolveHost(string? snapshotValue, string defaultValue)
    {
        return !string.IsNullOrWhiteSpace(snapshotValue)
            ? NormalizeHost(snapshotValue)
            : NormalizeHost(defaultValue);
    }

    /// <summary>
    /// A null stored port uses the default, and either one is range-checked. For example, 0 or
    /// 70000 throws.
    /// </summary>
    private static int ResolvePort(int? snapshotValue, int defaultValue)
    {
        var resolvedPort = snapshotValue ?? defaultValue;
        ValidatePort(resolvedPort);
        return resolvedPort;
    }

    private static int NormalizePort(int port)
    {
        ValidatePort(port);
        return port;
    }

    /// <summary>
    /// " Token " becomes "token", and an empty value becomes "none". Any value outside none,
    /// password or token, such as "basic", throws.
    /// </summary>
    private static string NormalizeAuthMode(string? authMode)
    {
        var normalized = string.IsNullOrWhiteSpace(authMode)
            ? "none"
            : authMode.Trim().ToLowerInvariant();

        return normalized is not ("none" or "password" or "token")
            ? throw new UserFriendlyException("VSCode Server auth mode must be one of: none, password, token.")
            : normalized;
    }

    private static string NormalizeHost(string? host)
    {
        if (string.IsNullOrWhiteSpace(host))
        {
            throw new UserFriendlyException("VSCode Server host is required.");
        }

        var normalized = host.Trim();
        // Uri.CheckHostName returns Unknown for strings that are neither an IP address nor a DNS
        // name, such as a value with spaces in it, and that value is rejected.
        return Uri.CheckHostName(normalized) == UriHostNameType.Unknown
            ? throw new UserFriendlyException("VSCode Server host must be a valid IP address or DNS name.")
            : normalized;
    }

    private static void ValidatePort(int port)
    {
        if (port is < 1 or > 65535)
        {
            throw new UserFriendlyException("VSCode Server port must be between 1 and 65535.");
        }
    }

    /// <summary>
    /// Whitespace-only counts as no secret, which is how a blank secret in an update means "keep
    /// the stored one".
    /// </summary>
    private static string? NormalizeOptionalSecret(string? secret)
    {
        return string.IsNullOrWhiteSpace(secret) ? null : secret.Trim();
    }

    private static string NormalizeSource(string? source)
    {
        // Null or unrecognised sources map to "server-defaults". The instance service checks for
        // that exact value when deciding whether to list the observed endpoint.
        return source?.Trim().ToLowerInvariant() switch
        {
            "local-dev-managed" => "local-dev-managed",
            "desktop-managed" => "desktop-managed",
            "external" => "external",
            "persisted" => "persisted",
            _ => "server-defaults"
        };
    }

    /// <summary>
    /// Unlike NormalizeSource, this accepts any non-empty value after trimming and lower-casing,
    /// and falls back only when the value is empty.
    /// </summary>
    private static string NormalizeSecretSource(string? source, string fallback)
    {
        var normalized = source?.Trim().ToLowerInvariant();
        return string.IsNullOrWhiteSpace(normalized) ? fallback : normalized;
    }

    /// <summary>
    /// When locked, the input must repeat the current resolved enablement, host, port and auth
    /// mode, and must not supply a secret. Invalid host, port or auth values throw their own
    /// validation error before this comparison is made.
    /// </summary>
    private static void ValidateLockedBootstrapUpdate(
        UpdateVsCodeServerSettingsDto input,
        VsCodeServerResolvedSettings resolvedSettings)
    {
        var normalizedHost = NormalizeHost(input.CodeServer.Host);
        var normalizedPort = NormalizePort(input.CodeServer.Port);
        var normalizedAuthMode = NormalizeAuthMode(input.CodeServer.AuthMode);
        var lockedSettings = resolvedSettings.CodeServer;
        var normalizedLockedAuthMode = NormalizeAuthMode(lockedSettings.AuthMode);

        if (input.Enabled != resolvedSettings.Enabled ||
            !string.Equals(normalizedHost, lockedSettings.Host, StringComparison.Ordinal) ||
            normalizedPort != lockedSettings.Port ||
            !string.Equals(normalizedAuthMode, normalizedLockedAuthMode, StringComparison.Ordinal) ||
            NormalizeOptionalSecret(input.CodeServer.Secret) != null)
        {
            throw CreateLockedBootstrapException(lockedSettings.Source);
        }
    }

    /// <summary>
    /// The message is chosen by the locked source, so the local dev workflow gets its own
    /// instructions.
    /// </summary>
    private static UserFriendlyException CreateLockedBootstrapException(string source)
    {
        return new UserFriendlyException(
            string.Equals(source, "local-dev-managed", StringComparison.Ordinal)
                ? LockedLocalDevManagedUpdateMessage
                : LockedBootstrapUpdateMessage);
    }

}
