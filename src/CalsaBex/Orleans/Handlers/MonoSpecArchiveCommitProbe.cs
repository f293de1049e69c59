using System.Diagnostics;
using System.Globalization;

namespace CalsaBex.Orleans.Handlers;

/// <summary>
/// Asks git whether a repository has a commit made at or after a given time, for the MonoSpecs
/// archive auto-commit achievement.
/// </summary>
internal static class MonoSpecArchiveCommitProbe
{
    private static readonly TimeSpan GitTimeout = TimeSpan.FromSeconds(15);

    /// <summary>
    /// An unspecified kind is taken as UTC already; a local time is converted.
    /// </summary>
    internal static DateTime AsUtc(DateTime value) => value.Kind switch
    {
        DateTimeKind.Utc => value,
        DateTimeKind.Local => value.ToUniversalTime(),
        _ => DateTime.SpecifyKind(value, DateTimeKind.Utc)
    };

    /// <summary>
    /// False when the path is blank, is no repository, git cannot run, or no commit on HEAD is
    /// dated at or after <paramref name="sinceUtc"/>.
    /// </summary>
    internal static bool HasCommitSince(string? repositoryPath, DateTime sinceUtc)
    {
        if (string.IsNullOrWhiteSpace(repositoryPath) || !Directory.Exists(repositoryPath))
        {
            return false;
        }

        var startInfo = new ProcessStartInfo("git")
        {
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            UseShellExecute = false,
            CreateNoWindow = true
        };
        startInfo.ArgumentList.Add("-C");
        startInfo.ArgumentList.Add(repositoryPath);
        startInfo.ArgumentList.Add("log");
        startInfo.ArgumentList.Add("-1");
        startInfo.ArgumentList.Add("--format=%H");
        startInfo.ArgumentList.Add("--since=" + AsUtc(sinceUtc).ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture));

        try
        {
            using var process = Process.Start(startInfo);
            if (process is null)
            {
                return false;
            }

            var output = process.StandardOutput.ReadToEndAsync();
            _ = process.StandardError.ReadToEndAsync();
            if (!process.WaitForExit(GitTimeout))
            {
                process.Kill(entireProcessTree: true);
                return false;
            }

            return process.ExitCode == 0 && !string.IsNullOrWhiteSpace(output.GetAwaiter().GetResult());
        }
        catch (Exception ex) when (ex is System.ComponentModel.Win32Exception or InvalidOperationException)
        {
            return false;
        }
    }
}
