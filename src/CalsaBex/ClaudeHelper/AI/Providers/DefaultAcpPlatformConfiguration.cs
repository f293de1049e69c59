using CalsaBex.Models;

namespace CalsaBex.ClaudeHelper.AI.Providers;

/// <summary>
/// Platform configuration of an ACP provider that has no section under AI:PlatformConfigurations:
/// the tool's own command name on PATH, no extra arguments, and a fixed startup timeout.
/// </summary>
public sealed class DefaultAcpPlatformConfiguration(AIProviderType providerType, string executablePath) : IAcpPlatformConfiguration
{
    public const int DefaultStartupTimeoutMs = 15000;

    public string ProviderName { get; } = providerType.ToStringValue();

    public AcpTransportType TransportType => AcpTransportType.Stdio;

    public string GetExecutablePath() => executablePath;

    public string GetArguments() => string.Empty;

    public TimeSpan GetStartupTimeout() => TimeSpan.FromMilliseconds(DefaultStartupTimeoutMs);

    public Dictionary<string, string> GetEnvironmentVariables() => new(StringComparer.Ordinal);

    public void Validate()
    {
        if (string.IsNullOrWhiteSpace(executablePath))
        {
            throw new InvalidOperationException($"{ProviderName}: ExecutablePath is required.");
        }
    }
}
