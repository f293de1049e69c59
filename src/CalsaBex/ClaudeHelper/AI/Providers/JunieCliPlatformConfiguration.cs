/*
 * Describes how to start the Junie CLI as an ACP agent over stdio. The Get methods return the
 * properties unchanged, and Validate rejects a blank executable path or a non-positive startup
 * timeout.
 */
using CalsaBex.Models;

namespace CalsaBex.ClaudeHelper.AI.Providers;

public sealed class JunieCliPlatformConfiguration : IAcpPlatformConfiguration
{
    public string ProviderName { get; set; } = AIProviderType.JunieCli.ToStringValue();

    public AcpTransportType TransportType => AcpTransportType.Stdio;

    public string ExecutablePath { get; set; } = "junie";

    public string Arguments { get; set; } = string.Empty;

    /// <summary>
    /// 15000 ms is fifteen seconds, much shorter than the Hermes default.
    /// </summary>
    public int StartupTimeoutMs { get; set; } = 15000;

    public string? AuthenticationMethod { get; set; }

    public string? AuthenticationToken { get; set; }

    public string? AuthenticationHint { get; set; }

    public Dictionary<string, string>? EnvironmentVariables { get; set; }

    public string GetExecutablePath() => ExecutablePath;

    public string GetArguments() => Arguments;

    public TimeSpan GetStartupTimeout() => TimeSpan.FromMilliseconds(StartupTimeoutMs);

    public Dictionary<string, string>? GetEnvironmentVariables() => EnvironmentVariables;

    /// <summary>
    /// Only the path and the timeout are checked; the three authentication properties may stay
    /// null.
    /// </summary>
    public void Validate()
    {
        if (string.IsNullOrWhiteSpace(ExecutablePath))
        {
            throw new InvalidOperationException(
                $"{nameof(JunieCliPlatformConfiguration)}: ExecutablePath is required for JunieCli provider.");
        }

        if (StartupTimeoutMs <= 0)
        {
            throw new ArgumentOutOfRangeException(
                nameof(StartupTimeoutMs),
                StartupTimeoutMs,
                $"{nameof(JunieCliPlatformConfiguration)}: StartupTimeoutMs must be greater than 0.");
        }
    }
}
