using System;
using System.Collections.Generic;

namespace CalsaBex.ClaudeHelper.AI.Providers;

/// <summary>
/// Configuration model for the generic WebSocket ACP provider.
/// Supports both managed port allocation and an externally fixed port.
/// </summary>
public class WebSocketPlatformConfiguration : IAcpPlatformConfiguration
{
    /// <summary>
    /// Gets the transport type. Always returns WebSocket.
    /// </summary>
    public AcpTransportType TransportType => AcpTransportType.WebSocket;

    /// <summary>
    /// Gets or sets the provider name used to resolve the configuration.
    /// </summary>
    public string ProviderName { get; set; } = "WebSocketProvider";

    /// <summary>
    /// Gets or sets the path to the executable.
    /// </summary>
    public string ExecutablePath { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the command-line arguments passed to the executable.
    /// Supports {port} placeholder for dynamically allocated ports.
    /// </summary>
    public string Arguments { get; set; } = "--experimental-acp --port {port}";

    /// <summary>
    /// Gets or sets the minimum port number for port allocation (Managed mode).
    /// </summary>
    public int MinPort { get; set; } = 8090;

    /// <summary>
    /// Gets or sets the maximum port number for port allocation (Managed mode).
    /// </summary>
    public int MaxPort { get; set; } = 9000;

    /// <summary>
    /// Gets or sets the port allocation mode.
    /// </summary>
    public PortAllocationMode PortMode { get; set; } = PortAllocationMode.Managed;

    /// <summary>
    /// Gets or sets the externally fixed port (ExternalFixedPort mode).
    /// </summary>
    public int? ExternalPort { get; set; }

    /// <summary>
    /// Gets or sets the external endpoint URI (optional).
    /// </summary>
    public string? ExternalEndpoint { get; set; }

    /// <summary>
    /// Gets or sets the peer identifier.
    /// </summary>
    public string PeerId { get; set; } = "client";

    /// <summary>
    /// Gets or sets the authentication method.
    /// </summary>
    public string AuthMethod { get; set; } = "default";

    /// <summary>
    /// Gets or sets the startup timeout in milliseconds.
    /// </summary>
    public int StartupTimeoutMs { get; set; } = 5000;

    /// <summary>
    /// Gets the path to the executable.
    /// </summary>
    /// <returns>The executable path.</returns>
    public string GetExecutablePath() => ExecutablePath;

    /// <summary>
    /// Gets the configured command arguments with the specified assigned-port placeholder expanded when present.
    /// </summary>
    /// <param name="port">The assigned local port to substitute into <c>{port}</c>.</param>
    /// <returns>The materialized arguments string.</returns>
    public string GetArguments(int? port = null)
    {
        // With no port, or no placeholder in Arguments, the string comes back unchanged, so a
        // literal {port} can reach the process if no port is passed. For example, port 8123 turns
        // "--experimental-acp --port {port}" into "--experimental-acp --port 8123".
        if (port.HasValue && Arguments.Contains("{port}"))
        {
            // Replace substitutes every occurrence, so the placeholder may appear more than once.
            // The port text comes from ToString with the current culture.
            return Arguments.Replace("{port}", port.Value.ToString());
        }
        return Arguments;
    }

    /// <summary>
    /// Backward-compatible arguments accessor without runtime port expansion.
    /// </summary>
    string IAcpPlatformConfiguration.GetArguments() => Arguments;

    /// <summary>
    /// Gets the startup timeout as a TimeSpan.
    /// </summary>
    /// <returns>The startup timeout.</returns>
    public TimeSpan GetStartupTimeout() => TimeSpan.FromMilliseconds(StartupTimeoutMs);

    /// <summary>
    /// Gets the additional environment variables to set when starting the process.
    /// </summary>
    /// <returns>The environment variables.</returns>
    public Dictionary<string, string> GetEnvironmentVariables() => EnvironmentVariables;

    /// <summary>
    /// Gets or sets the additional environment variables to set when starting the process.
    /// </summary>
    public Dictionary<string, string> EnvironmentVariables { get; set; } = new Dictionary<string, string>();

    /// <summary>
    /// Validates this configuration.
    /// </summary>
    /// <exception cref="InvalidOperationException">When executable path is missing (Managed mode only).</exception>
    /// <exception cref="ArgumentOutOfRangeException">When port configuration is invalid.</exception>
    public void Validate()
    {
        // ExecutablePath is required only for Managed mode
        if (PortMode == PortAllocationMode.Managed && string.IsNullOrWhiteSpace(ExecutablePath))
        {
            // Only Managed mode launches the executable itself; in ExternalFixedPort mode an empty
            // ExecutablePath is accepted.
            throw new InvalidOperationException(
                $"WebSocketPlatformConfiguration: ExecutablePath is required for provider '{ProviderName}'.");
        }

        // Modes other than Managed and ExternalFixedPort match no case and skip all port checks.
        // Managed mode ignores ExternalPort, and ExternalFixedPort mode ignores MinPort and
        // MaxPort.
        switch (PortMode)
        {
            case PortAllocationMode.Managed:
                // Checked before the range checks, so an out-of-range pair such as MinPort 70000
                // and MaxPort 60000 throws ArgumentException, not ArgumentOutOfRangeException.
                // Equal bounds are also rejected, so the range always holds at least two ports,
                // for example 8090 to 8091.
                if (MinPort >= MaxPort)
                {
                    throw new ArgumentException(
                        $"WebSocketPlatformConfiguration: MinPort ({MinPort}) must be less than MaxPort ({MaxPort}).");
                }

                if (MinPort < 1 || MinPort > 65535)
                {
                    throw new ArgumentOutOfRangeException(
                        nameof(MinPort),
                        MinPort,
                        "WebSocketPlatformConfiguration: MinPort must be between 1 and 65535.");
                }

                if (MaxPort < 1 || MaxPort > 65535)
                {
                    throw new ArgumentOutOfRangeException(
                        nameof(MaxPort),
                        MaxPort,
                        "WebSocketPlatformConfiguration: MaxPort must be between 1 and 65535.");
                }
                break;

            case PortAllocationMode.ExternalFixedPort:
                // A null ExternalPort fails here with InvalidOperationException rather than a
                // range error.
                if (!ExternalPort.HasValue)
                {
                    throw new InvalidOperationException(
                        "WebSocketPlatformConfiguration: ExternalPort must be configured when PortMode is ExternalFixedPort.");
                }

                // Only reached when ExternalPort has a value, so .Value cannot throw here; the
                // range 1 to 65535 matches the managed-mode bounds.
                if (ExternalPort.Value < 1 || ExternalPort.Value > 65535)
                {
                    throw new ArgumentOutOfRangeException(
                        nameof(ExternalPort),
                        ExternalPort.Value,
                        "WebSocketPlatformConfiguration: ExternalPort must be between 1 and 65535.");
                }
                break;
        }

        // Zero passes this check and gives a TimeSpan.Zero startup timeout.
        if (StartupTimeoutMs < 0)
        {
            throw new ArgumentOutOfRangeException(
                nameof(StartupTimeoutMs),
                StartupTimeoutMs,
                "WebSocketPlatformConfiguration: StartupTimeoutMs must be non-negative.");
        }

        // Whitespace-only values count as missing, the same as null or empty.
        if (string.IsNullOrWhiteSpace(PeerId))
        {
            throw new InvalidOperationException(
                "WebSocketPlatformConfiguration: PeerId is required.");
        }

        if (string.IsNullOrWhiteSpace(AuthMethod))
        {
            throw new InvalidOperationException(
                "WebSocketPlatformConfiguration: AuthMethod is required.");
        }
    }
}
