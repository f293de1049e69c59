/*
 * Holds the settings used to launch the DshCli ACP provider over stdio and exposes them through
 * the getter methods. Validate throws on a blank executable path, a non-positive startup timeout,
 * a non-positive probe cache period, or a null or blank image-blind model id.
 */
namespace CalsaBex.ClaudeHelper.AI.Providers;

/// <summary>
/// Platform configuration contract for the DshCli ACP provider.
/// </summary>
public sealed class DshCliPlatformConfiguration : IAcpPlatformConfiguration
{
    public string ProviderName { get; set; } = null!;

    /// <summary>
    /// Fixed value with no setter, so configuration cannot select another transport.
    /// </summary>
    public AcpTransportType TransportType => AcpTransportType.Stdio;

    public string ExecutablePath { get; set; } = null!;

    public string? Arguments { get; set; }

    public int StartupTimeoutMs { get; set; }

    public Dictionary<string, string>? EnvironmentVariables { get; set; }

    /// <summary>
    /// Model ids known to reject image input.
    /// </summary>
    public List<string> ImageBlindModels { get; set; } = [];

    /// <summary>
    /// How long a model image-input probe result is reused, in seconds.
    /// </summary>
    public int ImageProbeCacheSeconds { get; set; }

    public string GetExecutablePath() => ExecutablePath;

    public string? GetArguments() => Arguments;

    /// <summary>
    /// Example: 30000 gives a 30-second timeout. The unset default of 0 gives a zero timeout unless
    /// Validate has run.
    /// </summary>
    public TimeSpan GetStartupTimeout() => TimeSpan.FromMilliseconds(StartupTimeoutMs);

    public Dictionary<string, string>? GetEnvironmentVariables() => EnvironmentVariables;

    public void Validate()
    {
        if (string.IsNullOrWhiteSpace(ExecutablePath))
        {
            throw new InvalidOperationException("DshCliPlatformConfiguration: ExecutablePath is required for DshCli provider.");
        }

        if (StartupTimeoutMs <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(StartupTimeoutMs), StartupTimeoutMs, "DshCliPlatformConfiguration: StartupTimeoutMs must be greater than 0.");
        }

        // The default is 0, so configuration must set this value explicitly or Validate throws.
        if (ImageProbeCacheSeconds <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(ImageProbeCacheSeconds), ImageProbeCacheSeconds, "DshCliPlatformConfiguration: ImageProbeCacheSeconds must be greater than 0.");
        }

        // The null check is needed because the setter can replace the empty-list initializer with
        // null.
        if (ImageBlindModels is null || ImageBlindModels.Any(string.IsNullOrWhiteSpace))
        {
            throw new InvalidOperationException("DshCliPlatformConfiguration: ImageBlindModels must not contain blank model ids.");
        }
    }
}
