using System.ComponentModel;
using System.Diagnostics;

namespace CalsaBex.Web.Services;

/// <summary>
/// Runs the system GitHub CLI (gh) found in PATH and captures what it prints.
/// </summary>
public sealed class GitHubCliCommandRunner : IGitHubCliCommandRunner
{
    private const string Executable = "gh";

    public async Task<GitHubCliCommandResult> RunAsync(
        IReadOnlyList<string> arguments,
        CancellationToken cancellationToken = default)
    {
        var startInfo = new ProcessStartInfo(Executable)
        {
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            RedirectStandardInput = true,
            UseShellExecute = false,
            CreateNoWindow = true,
        };
        foreach (var argument in arguments)
        {
            startInfo.ArgumentList.Add(argument);
        }

        // gh must not stop to ask for input; a prompt would otherwise wait forever.
        startInfo.Environment["GH_PROMPT_DISABLED"] = "1";

        using var process = new Process { StartInfo = startInfo };
        try
        {
            process.Start();
        }
        catch (Win32Exception)
        {
            return GitHubCliCommandResult.ExecutableMissing();
        }

        process.StandardInput.Close();
        var stdOut = process.StandardOutput.ReadToEndAsync(cancellationToken);
        var stdErr = process.StandardError.ReadToEndAsync(cancellationToken);
        try
        {
            await process.WaitForExitAsync(cancellationToken);
        }
        catch (OperationCanceledException)
        {
            process.Kill(entireProcessTree: true);
            throw;
        }

        return new GitHubCliCommandResult(process.ExitCode, await stdOut, await stdErr, false);
    }
}
