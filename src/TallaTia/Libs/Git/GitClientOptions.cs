/*
 * Holds git client settings: an optional executable path, extra environment variables, and two
 * timeouts defaulting to two and ten minutes.
 */
namespace TallaTia.Libs.Git;

public sealed class GitClientOptions
{
    public string? GitExecutablePath { get; set; }

    public TimeSpan CommandTimeout { get; set; } = TimeSpan.FromMinutes(2);

    public TimeSpan RemoteCommandTimeout { get; set; } = TimeSpan.FromMinutes(10);

    public IReadOnlyDictionary<string, string>? EnvironmentVariables { get; set; }
}
