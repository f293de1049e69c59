using CalsaBex.Models;

namespace CalsaBex.ClaudeHelper.AI.Providers;

/// <summary>
/// Platform configuration for the GeminiCli provider: gemini over stdio; the provider library adds the ACP flag.
/// </summary>
public sealed class GeminiCliPlatformConfiguration : IAcpPlatformConfiguration
{
    public string ProviderName { get; set; } = AIProviderType.GeminiCli.ToStringValue();

    /// <summary>
    /// Fixed to stdio and not settable, so configuration can't switch Gemini to another transport.
    /// </summary>
    public AcpTransportType TransportType => AcpTransportType.Stdio;

    public string ExecutablePath { get; set; } = "gemini";

    public string Arguments { get; set; } = string.Empty;

    /// <summary>
    /// 15000 ms is a 15-second startup window; Validate rejects zero and negative values.
    /// </summary>
    public int StartupTimeoutMs { get; set; } = 15000;

    public Dictionary<string, string>? EnvironmentVariables { get; set; }

    public string GetExecutablePath() => ExecutablePath;

    public string GetArguments() => Arguments;

    public TimeSpan GetStartupTimeout() => TimeSpan.FromMilliseconds(StartupTimeoutMs);

    public Dictionary<string, string>? GetEnvironmentVariables() => EnvironmentVariables;

    public void Validate()
    {
        // The path is checked before the timeout, so a config with both faults reports only the
        // missing path.
        if (string.IsNullOrWhiteSpace(ExecutablePath))
        {
            throw new InvalidOperationException(
                $"{nameof(GeminiCliPlatformConfiguration)}: ExecutablePath is required for GeminiCli provider.");
        }

        if (StartupTimeoutMs <= 0)
        {
            throw new ArgumentOutOfRangeException(
                nameof(StartupTimeoutMs),
                StartupTimeoutMs,
                $"{nameof(GeminiCliPlatformConfiguration)}: StartupTimeoutMs must be greater than 0.");
        }
    }
}
