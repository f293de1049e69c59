using System.Diagnostics;

namespace CalsaBex.Application.Services;

/// <summary>
/// Reads the user's global Git identity (user.name and user.email) with the git CLI; no identity is
/// detected when git is missing or neither value is set.
/// </summary>
public sealed class GitDefaultIdentityDetector : IGitDefaultIdentityDetector
{
    public async Task<GitDefaultIdentity?> DetectAsync(CancellationToken cancellationToken = default)
    {
        var name = await ReadGlobalValueAsync("user.name", cancellationToken);
        var email = await ReadGlobalValueAsync("user.email", cancellationToken);
        return name is null && email is null ? null : new GitDefaultIdentity(name, email);
    }

    private static async Task<string?> ReadGlobalValueAsync(string key, CancellationToken cancellationToken)
    {
        var startInfo = new ProcessStartInfo("git") { RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false };
        foreach (var argument in new[] { "config", "--global", "--get", key })
        {
            startInfo.ArgumentList.Add(argument);
        }

        using var process = Process.Start(startInfo);
        if (process is null)
        {
            return null;
        }

        var output = await process.StandardOutput.ReadToEndAsync(cancellationToken);
        await process.WaitForExitAsync(cancellationToken);
        // git exits with 1 when the key is not set.
        var value = output.Trim();
        return process.ExitCode == 0 && value.Length > 0 ? value : null;
    }
}
