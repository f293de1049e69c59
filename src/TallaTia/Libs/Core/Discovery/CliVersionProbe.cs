/*
 * Reads a version by launching the executable through CliProcessManager, once per argument set,
 * with a fixed timeout for each run. ProbeVersionAsync stops at the first run whose output holds a
 * version, or at a launch error. Otherwise it reports the failure of the last run. ExtractVersion
 * does the text matching.
 */
using System.Text.RegularExpressions;
using TallaTia.Libs.Core.Process;

namespace TallaTia.Libs.Core.Discovery;

/// <summary>A version read from a CLI, or why none was.</summary>
public sealed record CliVersionProbeResult(string? Version, CliVersionProbeFailure Failure);

/// <summary>
/// Runs an executable with each version argument set in turn and takes the first version number printed
/// (e.g. "2.1.4" from "claude 2.1.4 (Claude Code)").
/// </summary>
public sealed partial class CliVersionProbe
{
    private readonly CliProcessManager _processManager;
    private readonly TimeSpan _timeout;

    public CliVersionProbe()
        : this(new CliProcessManager(), TimeSpan.FromSeconds(10))
    {
    }

    public CliVersionProbe(CliProcessManager processManager, TimeSpan timeout)
    {
        _processManager = processManager ?? throw new ArgumentNullException(nameof(processManager));
        _timeout = timeout;
    }

    public async Task<CliVersionProbeResult> ProbeVersionAsync(
        string executablePath,
        IReadOnlyList<IReadOnlyList<string>> argumentSets,
        IReadOnlyDictionary<string, string?>? environment,
        CancellationToken cancellationToken = default)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(executablePath);
        // With an empty list of argument sets nothing runs and the result stays NotProbed.
        var failure = CliVersionProbeFailure.NotProbed;
        foreach (var arguments in argumentSets)
        {
            var run = await _processManager.RunAsync(executablePath, arguments, environment, _timeout, cancellationToken).ConfigureAwait(false);
            if (run.LaunchError is not null)
            {
                // Another argument set cannot help an executable that does not start.
                return new CliVersionProbeResult(null, CliVersionProbeFailure.LaunchFailed);
            }

            if (run.TimedOut)
            {
                failure = CliVersionProbeFailure.TimedOut;
                continue;
            }

            if (run.ExitCode != 0)
            {
                failure = CliVersionProbeFailure.NonZeroExit;
                continue;
            }

            // Standard output is searched first; standard error is searched only when the output
            // holds no match.
            var version = ExtractVersion(run.StandardOutput) ?? ExtractVersion(run.StandardError);
            if (version is not null)
            {
                return new CliVersionProbeResult(version, CliVersionProbeFailure.None);
            }

            failure = CliVersionProbeFailure.NoVersionInOutput;
        }

        // Only the failure of the last set tried survives: TimedOut followed by NonZeroExit gives
        // NonZeroExit.
        return new CliVersionProbeResult(null, failure);
    }

    /// <summary>
    /// Returns the first match only, without a leading v: "tool v1.0.0-rc.1" gives "1.0.0-rc.1",
    /// while a lone "12" with no dot does not match.
    /// </summary>
    internal static string? ExtractVersion(string output)
    {
        var match = VersionPattern().Match(output);
        return match.Success ? match.Value.TrimStart('v', 'V') : null;
    }

    [GeneratedRegex(@"\b[vV]?\d+\.\d+(?:\.\d+)?(?:[-+][0-9A-Za-z.\-]+)?")]
    private static partial Regex VersionPattern();
}
