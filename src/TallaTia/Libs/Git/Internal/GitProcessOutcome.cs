/*
 * Holds the exit code, the captured output streams and the failure flags of one git process run,
 * as built by GitProcessRunner.
 */
namespace TallaTia.Libs.Git.Internal;

/// <summary>
/// Stores normalized results from executing a git process.
/// </summary>
internal sealed record GitProcessOutcome(
    int ExitCode,
    string StandardOutput,
    string StandardError,
    bool TimedOut = false,
    string? LaunchError = null,
    bool Unavailable = false)
{
    /// <summary>
    /// Success needs exit code zero, no timeout and no launch error, so a NotFound outcome fails on
    /// both its -1 code and its message.
    /// </summary>
    public bool Succeeded => ExitCode == 0 && !TimedOut && LaunchError is null;

    public static GitProcessOutcome NotFound(string message)
    {
        return new GitProcessOutcome(-1, string.Empty, string.Empty, false, message, true);
    }
}
