using System.Collections.Generic;
using System.IO;
using CalsaBex.ClaudeHelper.Utils;
using static CalsaBex.ClaudeHelper.Utils.CommandUtil;

namespace CalsaBex.ClaudeHelper.AI.Providers;

/// <summary>
/// Carries the startup settings for the CodeBuddy CLI; Validate is the only member that checks
/// them, and the getters return the properties unchanged.
/// </summary>
public class CodebuddyPlatformConfiguration : IAcpPlatformConfiguration
{
    /// <summary>
    /// Gets the platform provider identifier for CodeBuddy CLI.
    /// </summary>
    public string ProviderName => "CodebuddyCli";

    /// <summary>
    /// Gets the ACP transport type used to communicate with the CodeBuddy CLI executable.
    /// </summary>
    public AcpTransportType TransportType => AcpTransportType.Stdio;

    /// <summary>
    /// Gets or sets the path to the codebuddy CLI executable.
    /// </summary>
    /// <remarks>
    /// If the value is an executable name (e.g., "codebuddy") instead of a full path,
    /// it is looked up via the PATH environment variable during validation.
    /// </remarks>
    public string ExecutablePath { get; set; } = "codebuddy";

    /// <summary>
    /// Gets or sets the default command-line arguments for the CodeBuddy CLI startup.
    /// </summary>
    public string Arguments { get; set; } = "--acp";

    /// <summary>
    /// Gets or sets the dictionary of environment variables to inject into the CodeBuddy CLI process.
    /// </summary>
    public Dictionary<string, string> EnvironmentVariables { get; set; } = new();

    /// <summary>
    /// Gets or sets the maximum time in milliseconds to wait for a codebuddy process to start
    /// before considering it failed. Default is 120000ms (2 minutes).
    /// </summary>
    public int StartupTimeoutMs { get; set; } = 120000;

    /// <summary>
    /// Gets the path to the codebuddy CLI executable.
    /// </summary>
    public string GetExecutablePath() => ExecutablePath;

    /// <summary>
    /// Gets the command-line arguments to pass to the codebuddy CLI.
    /// </summary>
    public string GetArguments() => Arguments;

    /// <summary>
    /// Gets the maximum time to wait for a CodeBuddy process to start.
    /// </summary>
    public TimeSpan GetStartupTimeout() => TimeSpan.FromMilliseconds(StartupTimeoutMs);

    /// <summary>
    /// Gets the environment variables to inject into the codebuddy process.
    /// </summary>
    public Dictionary<string, string> GetEnvironmentVariables() => EnvironmentVariables;

    /// <summary>
    /// Validates the CodeBuddy CLI platform configuration.
    /// Throws an exception if the configuration was not validated successfully.
    /// </summary>
    /// <exception cref="InvalidOperationException">
    /// ExecutablePath is empty, contains only whitespace characters, or cannot be found.
    /// </exception>
    /// <exception cref="ArgumentOutOfRangeException">
    /// StartupTimeoutMs is less than or equal to 0.
    /// </exception>
    public void Validate()
    {
        // Runs before the file checks, since File.Exists and Path.IsPathRooted need a non-blank
        // value for the messages below to mean anything.
        if (string.IsNullOrWhiteSpace(ExecutablePath))
        {
            throw new InvalidOperationException(
                "CodebuddyPlatformConfiguration: ExecutablePath is required for CodebuddyCli provider.");
        }

        // An existing file passes as is, so a relative path that resolves from the current
        // directory never reaches the PATH lookup.
        if (!File.Exists(ExecutablePath))
        {
            // For command names without path, check PATH
            if (!Path.IsPathRooted(ExecutablePath))
            {
                // Only a bare or relative name is searched for, using the current agent CLI
                // environment rather than this process's own PATH alone.
                if (!ExecutableResolver.IsExecutableAvailable(
                    ExecutablePath,
                    AgentCliRuntimeEnvironmentScope.CurrentEnvironment))
                {
                    throw new InvalidOperationException(
                        $"CodebuddyPlatformConfiguration: ExecutablePath '{ExecutablePath}' does not exist and is not found in PATH.");
                }
            }
            else
            {
                // A rooted path that does not exist fails outright; it is never retried against
                // PATH.
                throw new InvalidOperationException(
                    $"CodebuddyPlatformConfiguration: ExecutablePath '{ExecutablePath}' does not exist.");
            }
        }

        // Checked last, so a bad path is reported before a bad timeout; zero would make the
        // startup wait expire at once.
        if (StartupTimeoutMs <= 0)
        {
            throw new ArgumentOutOfRangeException(
                nameof(StartupTimeoutMs),
                StartupTimeoutMs,
                "CodebuddyPlatformConfiguration: StartupTimeoutMs must be greater than 0.");
        }
    }
}
