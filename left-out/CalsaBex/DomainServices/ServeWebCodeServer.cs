/*
 * Runs the VS Code CLI in serve-web mode as a managed code server by overriding the hooks of
 * ManagedCodeServerBase. It supplies the identity, the data directory and the command-line
 * arguments. Both the availability report and the executable used at launch come from
 * VsCodeServerExecutableSupportResolver. The resolver is given the executable path from the
 * settings and the optional runtime environment passed at construction. The data directory is
 * derived from the "DataDir" configuration value and the implementation id each time it is read.
 * The arguments place the server under /vscode-server and either pass a connection token or turn
 * token checking off.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using CalsaBex.Application.Contracts.Configuration;

namespace CalsaBex.DomainServices;

public sealed class ServeWebCodeServer : ManagedCodeServerBase
{
    private static readonly string[] ImplementationCapabilities =
    [
        "folder",
        "workspace"
    ];

    private readonly IConfiguration _configuration;
    private readonly IReadOnlyDictionary<string, string>? _runtimeEnvironment;

    public ServeWebCodeServer(
        ILogger<ServeWebCodeServer> logger,
        IConfiguration configuration,
        IOptions<VsCodeServerOptions> options,
        IHttpClientFactory httpClientFactory,
        IReadOnlyDictionary<string, string>? runtimeEnvironment = null) : base(options, httpClientFactory, logger)
    {
        _configuration = configuration;
        _runtimeEnvironment = runtimeEnvironment;
    }

    public override string ImplementationId => "code-serve-web";
    public override string DisplayName => "code serve-web";
    public override IReadOnlyList<string> Capabilities => ImplementationCapabilities;
    /// <summary>
    /// The directory is recomputed from the current "DataDir" configuration value on every read,
    /// not cached.
    /// </summary>
    public override string DataDirectory => ResolveManagedDataDirectory();
    public override string VaultId => "vscodeservewebdata";
    public override string VaultName => "Code Serve-Web";
    protected override string PublicServerBasePath => "/vscode-server";

    private string ResolveManagedDataDirectory()
    {
        return VsCodeServerRuntimePathHelper.ResolveServerDataDirectory(_configuration["DataDir"], ImplementationId);
    }

    /// <summary>
    /// Configured and available are the same flag here, because the resolver gives only one
    /// supported-or-not answer for the CLI.
    /// </summary>
    public override CodeServerImplementationAvailability GetAvailability(VsCodeServerImplementationResolvedSettings settings)
    {
        var resolution = VsCodeServerExecutableSupportResolver.Resolve(settings.ExecutablePath, _runtimeEnvironment);
        return new CodeServerImplementationAvailability(
            IsConfigured: resolution.IsSupported,
            IsAvailable: resolution.IsSupported,
            FailureReason: resolution.FailureReason);
    }

    /// <summary>
    /// The executable is resolved the same way as in GetAvailability. An unsupported or blank
    /// result throws instead of returning, so startup cannot go ahead without a concrete path.
    /// </summary>
    protected override string ResolveExecutablePath(VsCodeServerImplementationResolvedSettings settings)
    {
        var resolution = VsCodeServerExecutableSupportResolver.Resolve(settings.ExecutablePath, _runtimeEnvironment);
        if (!resolution.IsSupported || string.IsNullOrWhiteSpace(resolution.ResolvedExecutablePath))
        {
            throw new InvalidOperationException(resolution.FailureReason ?? "VS Code CLI is unavailable for code serve-web startup.");
        }

        return resolution.ResolvedExecutablePath;
    }

    protected override IReadOnlyList<string> BuildArguments(string host, int port, string serverDataDir, string? connectionToken, VsCodeServerImplementationResolvedSettings settings)
    {
        var arguments = new List<string>
        {
            "serve-web",
            "--accept-server-license-terms",
            "--host", host,
            "--port", port.ToString(),
            "--server-data-dir", serverDataDir,
            "--server-base-path", PublicServerBasePath
        };

        // A null, empty or whitespace token turns token checking off rather than passing a blank
        // token value.
        if (string.IsNullOrWhiteSpace(connectionToken))
        {
            arguments.Add("--without-connection-token");
        }
        else
        {
            arguments.Add("--connection-token");
            arguments.Add(connectionToken);
        }

        return arguments;
    }
}
