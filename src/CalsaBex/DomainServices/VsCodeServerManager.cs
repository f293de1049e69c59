/*
 * Turns resolved VSCode Server settings into a status descriptor, and then into a launch context
 * from which callers build launch URLs. Describe reports Disabled when the settings are off and
 * otherwise the outcome of Validate. BuildLaunchContextAsync stores that outcome as a runtime
 * snapshot before it rejects disabled or invalid settings with a BusinessException. A valid
 * request with a target, when the optional instance registry has managed launching enabled and the
 * source is not locked, gets a managed instance and its port; otherwise the context points at the
 * configured host and port. The URL methods delegate to VsCodeServerLaunchUrlBuilder.
 */
using Microsoft.Extensions.Logging;
using CalsaBex.Orleans;
using System.Linq;
using Volo.Abp;

namespace CalsaBex.DomainServices;

public sealed class VsCodeServerManager
{
    private readonly ILogger<VsCodeServerManager> _logger;
    private readonly IVsCodeServerRuntimeStatusStore _runtimeStatusStore;
    /// <summary>
    /// Optional. When it is null, managed launching is never active and every context targets the
    /// configured external server.
    /// </summary>
    private readonly CodeServerInstanceRegistry? _instanceRegistry;

    public VsCodeServerManager(
        ILogger<VsCodeServerManager> logger,
        IVsCodeServerRuntimeStatusStore runtimeStatusStore,
        CodeServerInstanceRegistry? instanceRegistry = null)
    {
        _logger = logger;
        _runtimeStatusStore = runtimeStatusStore;
        _instanceRegistry = instanceRegistry;
    }

    /// <summary>
    /// A bad host or port does not throw here: the status carries the problem, and the base URL
    /// falls back to empty when it cannot be built.
    /// </summary>
    public CodeServerRuntimeDescriptor Describe(VsCodeServerResolvedSettings settings)
    {
        ArgumentNullException.ThrowIfNull(settings);

        var codeServerSettings = settings.CodeServer;
        // Disabled settings skip validation, so a disabled but misconfigured server still reports
        // Disabled rather than Invalid.
        if (!settings.Enabled)
        {
            return new CodeServerRuntimeDescriptor(
                VsCodeServerRuntimeStatusKind.Disabled,
                "VSCode Server is disabled.",
                "PCode.VsCodeServer.Disabled",
                null,
                SupportedCapabilities,
                BuildBaseUrlOrEmpty(codeServerSettings.Host, codeServerSettings.Port),
                codeServerSettings.Host,
                codeServerSettings.Port,
                codeServerSettings.AuthMode,
                codeServerSettings.Source,
                codeServerSettings.SourceLocked,
                codeServerSettings.HasSecret,
                codeServerSettings.SecretSource);
        }

        var status = Validate(codeServerSettings);
        return new CodeServerRuntimeDescriptor(
            status.Status,
            status.StatusMessage,
            status.ErrorCode,
            status.LastError,
            SupportedCapabilities,
            BuildBaseUrlOrEmpty(codeServerSettings.Host, codeServerSettings.Port),
            codeServerSettings.Host,
            codeServerSettings.Port,
            codeServerSettings.AuthMode,
            codeServerSettings.Source,
            codeServerSettings.SourceLocked,
            codeServerSettings.HasSecret,
            codeServerSettings.SecretSource);
    }

    public bool IsManagedLaunchActive(VsCodeServerResolvedSettings settings)
    {
        ArgumentNullException.ThrowIfNull(settings);
        // Both conditions are needed: a locked source forces the external path even when the
        // registry has managed launching turned on.
        return _instanceRegistry is { ManagedEnabled: true } && !settings.CodeServer.SourceLocked;
    }

    public async Task<VsCodeServerLaunchContext> BuildLaunchContextAsync(
        VsCodeServerResolvedSettings settings,
        CodeServerLaunchTarget? target = null,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(settings);

        var descriptor = Describe(settings);
        var snapshot = CreateRuntimeSnapshot(descriptor);
        // The snapshot is saved before the disabled and error checks, so failed attempts are
        // recorded with their status and last error too. Its effective port stays the configured
        // one even when a managed instance later uses another port.
        snapshot.LastAttemptedAtUtc = DateTimeOffset.UtcNow;
        await _runtimeStatusStore.SetSnapshotAsync(snapshot, cancellationToken);

        if (descriptor.Status == VsCodeServerRuntimeStatusKind.Disabled)
        {
            throw new BusinessException(
                "PCode.VsCodeServer.Disabled",
                descriptor.StatusMessage,
                logLevel: LogLevel.Warning);
        }

        // Any non-null error code here comes from Validate rejecting the settings. A Configured result
        // never carries one.
        if (descriptor.ErrorCode is not null)
        {
            throw new BusinessException(
                descriptor.ErrorCode,
                descriptor.StatusMessage,
                logLevel: LogLevel.Warning);
        }

        // A null target always takes the external path, even when managed launching is active.
        if (target is not null && IsManagedLaunchActive(settings))
        {
            // The null-forgiving operator rests on IsManagedLaunchActive, which is true only when
            // the registry is non-null. The auth mode is passed trimmed and lowercased, so " Token
            // " becomes "token".
            var instance = await _instanceRegistry!.EnsureManagedInstanceAsync(
                target,
                descriptor.Host,
                NormalizeAuthMode(descriptor.AuthMode) ?? "none",
                ResolveConnectionToken(settings.CodeServer),
                cancellationToken: cancellationToken);

            _logger.LogInformation(
                "Prepared managed code-server launch context for instance {InstanceId} on port {Port}.",
                instance.InstanceId,
                instance.Port);

            return new VsCodeServerLaunchContext
            {
                ImplementationId = "code-server",
                Host = descriptor.Host,
                ConfiguredPort = descriptor.Port,
                EffectivePort = instance.Port,
                BaseUrl = BuildBaseUrl(descriptor.Host, instance.Port),
                ConnectionToken = ResolveConnectionToken(settings.CodeServer),
                AuthMode = descriptor.AuthMode,
                Source = descriptor.Source,
                SourceLocked = descriptor.SourceLocked,
                HasSecret = descriptor.HasSecret,
                SecretSource = descriptor.SecretSource,
                ActiveCapabilities = descriptor.Capabilities.ToArray(),
                StatusMessage = descriptor.StatusMessage,
                InstanceId = instance.InstanceId,
                ExpiresAtUtc = instance.ExpiresAtUtc
            };
        }

        _logger.LogInformation(
            "Prepared external code-server launch context for {BaseUrl} from source {Source}.",
            descriptor.BaseUrl,
            descriptor.Source);

        // On the external path the effective and configured ports match, no expiry is set, and the
        // instance id is derived only from host and port.
        return new VsCodeServerLaunchContext
        {
            ImplementationId = "code-server",
            Host = descriptor.Host,
            ConfiguredPort = descriptor.Port,
            EffectivePort = descriptor.Port,
            BaseUrl = descriptor.BaseUrl,
            ConnectionToken = ResolveConnectionToken(settings.CodeServer),
            AuthMode = descriptor.AuthMode,
            Source = descriptor.Source,
            SourceLocked = descriptor.SourceLocked,
            HasSecret = descriptor.HasSecret,
            SecretSource = descriptor.SecretSource,
            ActiveCapabilities = descriptor.Capabilities.ToArray(),
            StatusMessage = descriptor.StatusMessage,
            InstanceId = CodeServerInstanceRegistry.BuildObservedInstanceId(descriptor.Host, descriptor.Port)
        };
    }

    public async Task<VsCodeServerRuntimeSnapshot> GetRuntimeSnapshotAsync(
        CancellationToken cancellationToken = default)
    {
        // Returns whatever the store holds, which after a launch attempt is the snapshot
        // BuildLaunchContextAsync saved.
        return await _runtimeStatusStore.GetSnapshotAsync(cancellationToken);
    }

    public string BuildFolderLaunchUrl(
        VsCodeServerLaunchContext context,
        string folderPath,
        string? language)
    {
        return VsCodeServerLaunchUrlBuilder.BuildFolderLaunchUrl(context, folderPath, language);
    }

    public string BuildFileLaunchUrl(VsCodeServerLaunchContext context, string filePath, string? language)
    {
        return VsCodeServerLaunchUrlBuilder.BuildFileLaunchUrl(context, filePath, language);
    }

    public string BuildWorkspaceLaunchUrl(
        VsCodeServerLaunchContext context,
        string workspacePath,
        string? language)
    {
        return VsCodeServerLaunchUrlBuilder.BuildWorkspaceLaunchUrl(context, workspacePath, language);
    }

    private static VsCodeServerRuntimeSnapshot CreateRuntimeSnapshot(CodeServerRuntimeDescriptor descriptor)
    {
        // The capability list is copied into a new array. LastAttemptedAtUtc is left for the
        // caller to set.
        return new VsCodeServerRuntimeSnapshot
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
            LastError = descriptor.LastError,
            StatusMessage = descriptor.StatusMessage
        };
    }

    /// <summary>
    /// Checks run in a fixed order, and the first failure wins: host present, host syntax, port
    /// range, auth mode, then secret. Absent values report Missing, malformed ones Invalid. For
    /// example, host "my host" fails CheckHostName and is Invalid, port 0 is Invalid, and auth
    /// "Token" without a secret is Missing.
    /// </summary>
    private static (VsCodeServerRuntimeStatusKind Status, string StatusMessage, string? ErrorCode, string? LastError) Validate(
        VsCodeServerImplementationResolvedSettings settings)
    {
        if (string.IsNullOrWhiteSpace(settings.Host))
        {
            return (
                VsCodeServerRuntimeStatusKind.Missing,
                "VSCode Server host is not configured.",
                "PCode.VsCodeServer.MissingConfiguration",
                "Host is missing.");
        }

        if (Uri.CheckHostName(settings.Host) == UriHostNameType.Unknown)
        {
            return (
                VsCodeServerRuntimeStatusKind.Invalid,
                "VSCode Server host must be a valid IP address or DNS name.",
                "PCode.VsCodeServer.InvalidConfiguration",
                "Host is invalid.");
        }

        if (settings.Port is < 1 or > 65535)
        {
            return (
                VsCodeServerRuntimeStatusKind.Invalid,
                "VSCode Server port must be between 1 and 65535.",
                "PCode.VsCodeServer.InvalidConfiguration",
                "Port is invalid.");
        }

        var authMode = NormalizeAuthMode(settings.AuthMode);
        if (authMode is null)
        {
            return (
                VsCodeServerRuntimeStatusKind.Invalid,
                "VSCode Server auth mode must be one of: none, password, token.",
                "PCode.VsCodeServer.InvalidConfiguration",
                "Auth mode is invalid.");
        }

        if (authMode != "none" && !settings.HasSecret)
        {
            return (
                VsCodeServerRuntimeStatusKind.Missing,
                "VSCode Server authentication is enabled but no password or token has been configured.",
                "PCode.VsCodeServer.MissingConfiguration",
                "Secret is missing.");
        }

        // The source comparison is ordinal and case-sensitive, so only the exact
        // "local-dev-managed" selects the local message.
        return (
            VsCodeServerRuntimeStatusKind.Configured,
            string.Equals(settings.Source, "local-dev-managed", StringComparison.Ordinal)
                ? "Local dev managed code-server connection is configured."
                : "External code-server connection is configured.",
            null,
            null);
    }

    private static string? ResolveConnectionToken(VsCodeServerImplementationResolvedSettings settings)
    {
        // A token is returned only when the mode is not "none" and the secret is not blank, and it
        // is trimmed. Password mode also yields the secret. An unrecognised mode normalizes to
        // null, which is not "none", so the secret would be returned; BuildLaunchContextAsync only
        // reaches this after Validate has accepted the mode.
        return NormalizeAuthMode(settings.AuthMode) == "none"
            ? null
            : string.IsNullOrWhiteSpace(settings.Secret)
                ? null
                : settings.Secret.Trim();
    }

    private static string BuildBaseUrl(string host, int port)
    {
        return new UriBuilder(Uri.UriSchemeHttp, host, port)
        {
            Path = "/"
        }.Uri.ToString();
    }

    private static string BuildBaseUrlOrEmpty(string host, int port)
    {
        // Describe uses this so that invalid settings still produce a descriptor. A port such as
        // 70000 makes UriBuilder throw, so the base URL is empty while Validate reports Invalid.
        try
        {
            return BuildBaseUrl(host, port);
        }
        catch (Exception ex) when (ex is UriFormatException or ArgumentOutOfRangeException)
        {
            return string.Empty;
        }
    }

    private static string? NormalizeAuthMode(string? authMode)
    {
        // Null, empty or whitespace-only input becomes "none", and known modes are trimmed and
        // lowercased (" PASSWORD " becomes "password"). Any other value, such as "basic", returns
        // null, which Validate treats as invalid.
        return authMode?.Trim().ToLowerInvariant() switch
        {
            "" or null => "none",
            "none" or "password" or "token" => authMode.Trim().ToLowerInvariant(),
            _ => null
        };
    }

    /// <summary>
    /// These are reported for every status, including Disabled and Invalid.
    /// </summary>
    private static readonly string[] SupportedCapabilities =
    [
        "file",
        "folder",
        "workspace"
    ];
}
