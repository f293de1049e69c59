using System.Diagnostics;
using System.Text;
using TallaTia.Libs.Core.Discovery;

namespace TallaTia.Libs.Providers.Runtime;

/// <summary>
/// Starts an agent CLI with redirected standard streams. A bare command name is looked up on the
/// PATH of the environment the tool will run in, so a tool installed (or stood in) under its own
/// name is found the way a shell would find it.
/// </summary>
public static class CliProcessLauncher
{
    private static readonly CliExecutableResolver Resolver = new();

    public static Process Start(
        string executablePath,
        IEnumerable<string> arguments,
        string? workingDirectory,
        IReadOnlyDictionary<string, string>? environmentVariables)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(executablePath);

        var startInfo = new ProcessStartInfo
        {
            FileName = ResolveExecutable(executablePath.Trim(), environmentVariables),
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            UseShellExecute = false,
            CreateNoWindow = true,
            StandardOutputEncoding = new UTF8Encoding(false),
            StandardErrorEncoding = new UTF8Encoding(false),
            StandardInputEncoding = new UTF8Encoding(false),
        };

        foreach (var argument in arguments)
        {
            startInfo.ArgumentList.Add(argument);
        }

        if (!string.IsNullOrWhiteSpace(workingDirectory))
        {
            startInfo.WorkingDirectory = workingDirectory;
        }

        if (environmentVariables is not null)
        {
            foreach (var (key, value) in environmentVariables)
            {
                startInfo.Environment[key] = value;
            }
        }

        return Process.Start(startInfo)
            ?? throw new InvalidOperationException($"Failed to start '{executablePath}'.");
    }

    /// <summary>
    /// Starts the tool as <see cref="Start"/> does and hands it to the tracker, if any, before
    /// anything is written to it.
    /// </summary>
    public static async Task<Process> StartAsync(
        ICliProcessOwnershipTracker? tracker,
        string executablePath,
        IEnumerable<string> arguments,
        string? workingDirectory,
        IReadOnlyDictionary<string, string>? environmentVariables)
    {
        var process = Start(executablePath, arguments, workingDirectory, environmentVariables);
        if (tracker is not null)
        {
            await tracker.TrackAsync(process, executablePath, workingDirectory).ConfigureAwait(false);
        }

        return process;
    }

    /// <summary>
    /// Kills the tool and everything it started, ignoring a process that already exited.
    /// </summary>
    public static async Task StopAsync(Process process, TimeSpan gracePeriod)
    {
        try
        {
            if (process.HasExited)
            {
                return;
            }

            using var grace = new CancellationTokenSource(gracePeriod);
            try
            {
                await process.WaitForExitAsync(grace.Token).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                process.Kill(entireProcessTree: true);
                await process.WaitForExitAsync().ConfigureAwait(false);
            }
        }
        catch (InvalidOperationException)
        {
            // The process was never started or is already gone.
        }
    }

    private static string ResolveExecutable(string executable, IReadOnlyDictionary<string, string>? environmentVariables)
    {
        var environment = environmentVariables?.ToDictionary(pair => pair.Key, pair => (string?)pair.Value);
        return Resolver.ResolveExecutablePath(executable, environment) ?? executable;
    }
}
