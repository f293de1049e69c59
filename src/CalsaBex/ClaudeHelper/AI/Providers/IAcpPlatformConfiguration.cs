namespace CalsaBex.ClaudeHelper.AI.Providers;

/// <summary>
/// Base interface for ACP platform-specific configuration.
/// Each ACP provider's platform configuration should implement this interface.
/// </summary>
public interface IAcpPlatformConfiguration
{
    /// <summary>
    /// Gets the unique provider name (used as config key).
    /// Examples: "GitHubCopilot", "Cline"
    /// </summary>
    string ProviderName { get; }

    /// <summary>
    /// Gets the transport type for this ACP provider.
    /// </summary>
    AcpTransportType TransportType { get; }

    /// <summary>
    /// Gets the executable path with default fallback logic.
    /// Returns user-configured value or platform-specific default.
    /// </summary>
    /// <returns>The executable path</returns>
    string GetExecutablePath();

    /// <summary>
    /// Gets the command-line arguments.
    /// Returns user-configured value or platform-specific default.
    /// </summary>
    /// <returns>The command-line arguments</returns>
    string GetArguments();

    /// <summary>
    /// Gets the startup timeout with default fallback.
    /// </summary>
    /// <returns>The startup timeout</returns>
    TimeSpan GetStartupTimeout();

    /// <summary>
    /// Validates required configuration exists.
    /// </summary>
    /// <exception cref="InvalidOperationException">Thrown when required configuration is missing</exception>
    void Validate();

    /// <summary>
    /// Gets environment variables for process startup.
    /// </summary>
    /// <returns>Environment variable dictionary</returns>
    Dictionary<string, string> GetEnvironmentVariables();
}
