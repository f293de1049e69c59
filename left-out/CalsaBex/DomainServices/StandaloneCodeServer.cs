/*
 * Describes the standalone code-server as a managed code server by overriding the hooks of
 * ManagedCodeServerBase. Every availability check and every launch path calls
 * ManagedCodeServerExecutableResolver again. The resolver gets the executable path from the
 * settings and the runtime environment given at construction. It returns a runtime context:
 * availability, failure reason, executable, environment, source, version, home and install state.
 * Failures at launch are raised as ManagedCodeServerStartupException carrying that context. The
 * data directory comes from the "DataDir" configuration, and its "workspaces" subfolder is created
 * before launch and passed as the final argument.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using CalsaBex.Application.Contracts.Configuration;

namespace CalsaBex.DomainServices;

public sealed class StandaloneCodeServer : ManagedCodeServerBase
{
    private static readonly string[] ImplementationCapabilities =
    [
        "folder",
        "workspace"
    ];

    private readonly IConfiguration _configuration;
    private readonly IReadOnlyDictionary<string, string>? _runtimeEnvironment;

    public StandaloneCodeServer(
        ILogger<StandaloneCodeServer> logger,
        IConfiguration configuration,
        IOptions<VsCodeServerOptions> options,
        IHttpClientFactory httpClientFactory,
        IReadOnlyDictionary<string, string>? runtimeEnvironment = null) : base(options, httpClientFactory, logger)
    {
        _configuration = configuration;
        _runtimeEnvironment = runtimeEnvironment;
    }

    public override string ImplementationId => "code-server";
    public override string DisplayName => "code-server";
    public override IReadOnlyList<string> Capabilities => ImplementationCapabilities;
    public override string DataDirectory => ResolveManagedDataDirectory();
    public override string VaultId => "vscodeserverdata";
    public override string VaultName => "Code Server";
    /// <summary>
    /// The server is served from the root path, and BuildArguments here passes no base-path option.
    /// </summary>
    protected override string PublicServerBasePath => "/";

    /// <summary>
    /// IsConfigured is always true. Only availability and the runtime details come from the
    /// resolver, so callers can report why code-server is missing and where the runtime was looked
    /// for.
    /// </summary>
    public override CodeServerImplementationAvailability GetAvailability(VsCodeServerImplementationResolvedSettings settings)
    {
        var runtime = ResolveRuntimeContext(settings);
        return new CodeServerImplementationAvailability(
            IsConfigured: true,
            IsAvailable: runtime.IsAvailable,
            FailureReason: runtime.FailureReason,
            RuntimeSource: runtime.RuntimeSource,
            RuntimeVersion: runtime.RuntimeVersion,
            RuntimeHome: runtime.RuntimeHome,
            InstallState: runtime.InstallState);
    }

    /// <summary>
    /// A failure throws ManagedCodeServerStartupException with the resolved context attached, not a
    /// bare InvalidOperationException.
    /// </summary>
    protected override string ResolveExecutablePath(VsCodeServerImplementationResolvedSettings settings)
    {
        var runtime = ResolveRuntimeContext(settings);
        if (!runtime.IsAvailable || string.IsNullOrWhiteSpace(runtime.ResolvedExecutablePath))
        {
            throw new ManagedCodeServerStartupException(
                runtime,
                runtime.FailureReason ?? "code-server executable is unavailable.");
        }

        return runtime.ResolvedExecutablePath;
    }

    /// <summary>
    /// Builds the full launch description: executable, arguments, runtime environment and runtime
    /// details. The context is resolved afresh here rather than reused from an earlier availability
    /// check. The returned task is already completed, and the cancellation token is never observed.
    /// </summary>
    protected override Task<ManagedCodeServerProcessSpec> ResolveProcessSpecAsync(
        VsCodeServerImplementationResolvedSettings settings,
        string host,
        int port,
        string serverDataDir,
        string? connectionToken,
        CancellationToken cancellationToken)
    {
        var runtime = ResolveRuntimeContext(settings);
        // Unavailability and a blank executable path are checked separately. Both report the
        // resolver's failure reason when there is one.
        if (!runtime.IsAvailable)
        {
            throw new ManagedCodeServerStartupException(
                runtime,
                runtime.FailureReason ?? "code-server executable is unavailable.");
        }

        if (string.IsNullOrWhiteSpace(runtime.ResolvedExecutablePath))
        {
            throw new ManagedCodeServerStartupException(
                runtime,
                runtime.FailureReason ?? "code-server executable is unavailable.");
        }

        // The folder must exist before launch because BuildArguments passes it as the final
        // positional argument.
        var startupTargetDirectory = ResolveStartupTargetDirectory();
        Directory.CreateDirectory(startupTargetDirectory);

        return Task.FromResult(new ManagedCodeServerProcessSpec(
            runtime.ResolvedExecutablePath,
            BuildArguments(host, port, serverDataDir, connectionToken, settings),
            runtime.RuntimeEnvironment,
            runtime.RuntimeSource,
            runtime.RuntimeVersion,
            runtime.RuntimeHome,
            runtime.InstallState));
    }

    /// <summary>
    /// AuthMode is trimmed, and a null, empty or whitespace value becomes "none". For example, "
    /// password " gives --auth password, while "" gives --auth none. serverDataDir is passed as
    /// --user-data-dir.
    /// </summary>
    protected override IReadOnlyList<string> BuildArguments(string host, int port, string serverDataDir, string? connectionToken, VsCodeServerImplementationResolvedSettings settings)
    {
        return
        [
            "--host", host,
            "--port", port.ToString(),
            "--user-data-dir", serverDataDir,
            "--auth", string.IsNullOrWhiteSpace(settings.AuthMode) ? "none" : settings.AuthMode.Trim(),
            "--disable-telemetry",
            "--disable-update-check",
            ResolveStartupTargetDirectory()
        ];
    }

    /// <summary>
    /// The result is always &lt;managed data directory&gt;/workspaces, and it is not created here.
    /// </summary>
    private string ResolveStartupTargetDirectory()
    {
        var runtimeRoot = Path.Combine(ResolveManagedDataDirectory(), "workspaces");
        return runtimeRoot;
    }

    private string ResolveManagedDataDirectory()
    {
        return VsCodeServerRuntimePathHelper.ResolveServerDataDirectory(_configuration["DataDir"], ImplementationId);
    }

    /// <summary>
    /// Each call consults the resolver again, so changes to the executable path in the settings
    /// take effect on the next check or launch.
    /// </summary>
    private ManagedCodeServerRuntimeContext ResolveRuntimeContext(VsCodeServerImplementationResolvedSettings settings)
    {
        return ManagedCodeServerExecutableResolver.Resolve(settings.ExecutablePath, _runtimeEnvironment);
    }
}
