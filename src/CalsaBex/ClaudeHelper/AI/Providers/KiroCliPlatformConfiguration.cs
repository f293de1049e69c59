using System.Text.Json;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Orleans;
using CalsaBex.DomainServices.Contracts;
using StreamJsonRpc;

namespace CalsaBex.ClaudeHelper.AI.Providers;

/// <summary>
/// Kiro CLI platform configuration.
/// Provides configuration for Kiro CLI ACP provider.
/// </summary>
public sealed class KiroCliPlatformConfiguration : IAcpPlatformConfiguration
{
    /// <summary>
    /// Gets the transport type.
    /// </summary>
    public AcpTransportType TransportType => AcpTransportType.Stdio;

    /// <summary>
    /// Gets or sets the provider name.
    /// </summary>
    public string ProviderName { get; set; } = "kiro-cli";

    /// <summary>
    /// Gets or sets the executable path.
    /// </summary>
    public string ExecutablePath { get; set; } = "kiro-cli";

    /// <summary>
    /// Gets or sets the command line arguments.
    /// </summary>
    public string Arguments { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the startup timeout in milliseconds.
    /// </summary>
    public int StartupTimeoutMs { get; set; } = 60000;

    /// <summary>
    /// Gets or sets the authentication method.
    /// </summary>
    public string? AuthenticationMethod { get; set; }

    /// <summary>
    /// Gets or sets the authentication token.
    /// </summary>
    public string? AuthenticationToken { get; set; }

    /// <summary>
    /// Gets or sets the bootstrap method.
    /// </summary>
    public string? BootstrapMethod { get; set; }

    /// <summary>
    /// Gets or sets the environment variables.
    /// </summary>
    public Dictionary<string, string>? EnvironmentVariables { get; set; }

    /// <summary>
    /// Gets the executable path.
    /// </summary>
    /// <returns>The executable path.</returns>
    public string GetExecutablePath() => ExecutablePath;

    /// <summary>
    /// Gets the command line arguments.
    /// </summary>
    /// <returns>The command line arguments.</returns>
    public string GetArguments() => Arguments;

    /// <summary>
    /// Gets the startup timeout.
    /// </summary>
    /// <returns>The startup timeout.</returns>
    public TimeSpan GetStartupTimeout() => TimeSpan.FromMilliseconds(StartupTimeoutMs);

    /// <summary>
    /// Gets the environment variables.
    /// </summary>
    /// <returns>The environment variables dictionary.</returns>
    public Dictionary<string, string>? GetEnvironmentVariables() => EnvironmentVariables;

    /// <summary>
    /// Validates the configuration.
    /// </summary>
    public void Validate()
    {
        // Whitespace-only paths are rejected too, so an empty or blank value set from
        // configuration fails here rather than when the process is started. The default "kiro-cli"
        // relies on the program being found by name, not by a full path.
        if (string.IsNullOrWhiteSpace(ExecutablePath))
            throw new InvalidOperationException("KiroCliPlatformConfiguration: ExecutablePath is required for kiro-cli provider.");

        // Zero and negative values are rejected because GetStartupTimeout converts this directly
        // into a TimeSpan, so the default of 60000 gives a 60-second wait. Validate checks nothing
        // about Arguments, the authentication fields or EnvironmentVariables, so an empty argument
        // string and a null environment dictionary both pass.
        if (StartupTimeoutMs <= 0)
            throw new ArgumentOutOfRangeException(nameof(StartupTimeoutMs), StartupTimeoutMs,
                "KiroCliPlatformConfiguration: StartupTimeoutMs must be greater than 0.");
    }
}
