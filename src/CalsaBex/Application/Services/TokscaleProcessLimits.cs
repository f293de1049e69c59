/*
 * Bundles the bounds the runner applies: Default allows 30 seconds, 8 MiB (8,388,608 bytes) of
 * stdout, a 2 second wait after a kill, and the system temp directory.
 */
namespace CalsaBex.Application.Services;

/// <summary>
/// Resource bounds applied to a Tokscale subprocess.
/// </summary>
public sealed record TokscaleProcessLimits(
    TimeSpan Timeout,
    int MaxStdoutBytes,
    TimeSpan KillGrace,
    string WorkingDirectory)
{
    public static TokscaleProcessLimits Default { get; } = new(
        Timeout: TimeSpan.FromSeconds(30),
        MaxStdoutBytes: 8 * 1024 * 1024,
        KillGrace: TimeSpan.FromSeconds(2),
        WorkingDirectory: Path.GetTempPath());
}
