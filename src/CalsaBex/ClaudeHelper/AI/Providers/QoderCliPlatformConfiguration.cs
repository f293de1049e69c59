/*
 * Holds the settings for running the QoderCli provider over the stdio transport. The defaults are
 * the executable name "qodercli", no arguments and a 120000 ms startup timeout. Each Get method
 * returns its settable property unchanged, and Validate rejects a blank executable path or a
 * timeout that is not positive.
 */
using CalsaBex.Models;

namespace CalsaBex.ClaudeHelper.AI.Providers;

public sealed class QoderCliPlatformConfiguration : IAcpPlatformConfiguration
{
    public string ProviderName { get; set; } = AIProviderType.QoderCli.ToStringValue();

    /// <summary>
    /// The transport is fixed and cannot be changed by configuration.
    /// </summary>
    public AcpTransportType TransportType => AcpTransportType.Stdio;

    public string ExecutablePath { get; set; } = "qodercli";

    public string Arguments { get; set; } = string.Empty;

    public int StartupTimeoutMs { get; set; } = 120000;

    public Dictionary<string, string>? EnvironmentVariables { get; set; }

    public string GetExecutablePath() => ExecutablePath;

    public string GetArguments() => Arguments;

    /// <summary>
    /// With the default of 120000 this gives a timeout of two minutes.
    /// </summary>
    public TimeSpan GetStartupTimeout() => TimeSpan.FromMilliseconds(StartupTimeoutMs);

    public Dictionary<string, string>? GetEnvironmentVariables() => EnvironmentVariables;

    /// <summary>
    /// The path is checked before the timeout, so a blank path throws InvalidOperationException
    /// even when the timeout is also invalid.
    /// </summary>
    public void Validate()
    {
        if (string.IsNullOrWhiteSpace(ExecutablePath))
        {
            throw new InvalidOperationException(
                "QoderCliPlatformConfiguration: ExecutablePath is required for QoderCli provider.");
        }

        if (StartupTimeoutMs <= 0)
        {
            throw new ArgumentOutOfRangeException(
                nameof(StartupTimeoutMs),
                StartupTimeoutMs,
                "QoderCliPlatformConfiguration: StartupTimeoutMs must be greater than 0.");
        }
    }
}
