using System.Collections.Generic;
using TallaTia.Libs.Providers.Acp;
using CalsaBex.Models;

namespace CalsaBex.ClaudeHelper.AI.Providers;

/// <summary>
/// Platform configuration for KimiCli provider (moonshot/kimi-cli).
/// Configurable executable path and startup arguments.
/// Transport: stdio.
/// </summary>
public sealed class KimiCliPlatformConfiguration : IAcpPlatformConfiguration
{
    public string ProviderName { get; set; } = AIProviderType.KimiCli.ToStringValue();

    /// <summary>
    /// Path to the KimiCli executable. Default: "kimi".
    /// </summary>
    public string ExecutablePath { get; set; } = "kimi";

    /// <summary>
    /// Command-line arguments passed to the KimiCli executable when starting ACP.
    /// </summary>
    public string Arguments { get; set; } = string.Empty;

    /// <summary>
    /// Timeout in milliseconds for ACP initialization during process startup.
    /// </summary>
    public int StartupTimeoutMs { get; set; } = 15000;

    /// <summary>
    /// Fixed to stdio and not settable, so no setting can change the transport.
    /// </summary>
    public AcpTransportType TransportType => AcpTransportType.Stdio;

    public string? AuthenticationMethod { get; set; }
    public string? AuthenticationToken { get; set; }
    public string? AuthenticationHint { get; set; }
    public Dictionary<string, string>? EnvironmentVariables { get; set; }

    public string GetExecutablePath() => ExecutablePath;

    public string GetArguments() => Arguments;

    /// <summary>
    /// Example: the default of 15000 ms gives a 15-second TimeSpan. Validate rejects zero and
    /// negative values, but this getter does no check of its own.
    /// </summary>
    public System.TimeSpan GetStartupTimeout() => System.TimeSpan.FromMilliseconds(StartupTimeoutMs);

    /// <summary>
    /// Returns the same dictionary instance, not a copy, and may return null when no variables are
    /// set.
    /// </summary>
    public Dictionary<string, string>? GetEnvironmentVariables() => EnvironmentVariables;

    public void Validate()
    {
        // Whitespace-only paths are rejected along with null and empty ones, so a blank override
        // of the "kimi" default fails here instead of at process start.
        if (string.IsNullOrWhiteSpace(ExecutablePath))
        {
            throw new System.InvalidOperationException(
                "KimiCliPlatformConfiguration: ExecutablePath is required for KimiCli provider.");
        }

        if (StartupTimeoutMs <= 0)
        {
            throw new System.ArgumentOutOfRangeException(
                nameof(StartupTimeoutMs),
                StartupTimeoutMs,
                "KimiCliPlatformConfiguration: StartupTimeoutMs must be greater than 0.");
        }
    }
}
