using System.ComponentModel;
using System.Diagnostics;
using System.Text;

namespace CalsaBex.Application.Services;

/// <summary>
/// Runs one install command with the resolved runtime environment, reports every output line as
/// progress while it runs and kills the process tree when the timeout passes or the caller
/// cancels. Output beyond the capture limit keeps its newest characters.
/// </summary>
public sealed class SkillInstallCommandRunner : ISkillInstallCommandRunner
{
    private static readonly UTF8Encoding Utf8NoBom = new(false);

    public async Task<SkillInstallCommandExecutionResult> ExecuteAsync(
        SkillInstallCommandExecutionRequest request,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(request);
        var startInfo = new ProcessStartInfo(request.FileName)
        {
            UseShellExecute = false,
            CreateNoWindow = true,
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            StandardOutputEncoding = Utf8NoBom,
            StandardErrorEncoding = Utf8NoBom
        };
        foreach (var argument in request.Arguments)
        {
            startInfo.ArgumentList.Add(argument);
        }

        foreach (var (key, value) in request.Environment)
        {
            startInfo.Environment[key] = value;
        }

        if (!string.IsNullOrWhiteSpace(request.WorkingDirectory))
        {
            startInfo.WorkingDirectory = request.WorkingDirectory;
        }

        using var process = new Process { StartInfo = startInfo };
        try
        {
            process.Start();
        }
        catch (Exception exception) when (exception is Win32Exception or InvalidOperationException or IOException)
        {
            return new SkillInstallCommandExecutionResult(false, false, null, null, exception.Message);
        }

        process.StandardInput.Close();
        var captured = new StringBuilder();
        var gate = new SemaphoreSlim(1, 1);
        var limit = Math.Max(0, request.MaxCapturedOutputCharacters);

        async Task PumpAsync(StreamReader reader, bool isError)
        {
            while (await reader.ReadLineAsync(CancellationToken.None) is { } line)
            {
                // The gate also keeps the two pumps' progress calls apart: a caller writing them
                // to one response stream may not write twice at once.
                await gate.WaitAsync(CancellationToken.None);
                try
                {
                    captured.AppendLine(line);
                    if (captured.Length > limit)
                    {
                        captured.Remove(0, captured.Length - limit);
                    }

                    if (request.OnProgressAsync is not null && !cancellationToken.IsCancellationRequested)
                    {
                        await request.OnProgressAsync(new SkillInstallCommandProgress(line, captured.ToString(), isError), cancellationToken);
                    }
                }
                finally
                {
                    gate.Release();
                }
            }
        }

        var pumps = Task.WhenAll(PumpAsync(process.StandardOutput, false), PumpAsync(process.StandardError, true));
        using var timeoutSource = new CancellationTokenSource(request.Timeout);
        using var linked = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, timeoutSource.Token);
        try
        {
            await process.WaitForExitAsync(linked.Token);
        }
        catch (OperationCanceledException)
        {
            process.Kill(entireProcessTree: true);
            await process.WaitForExitAsync(CancellationToken.None);
            await pumps;
            // The caller's own cancellation propagates; only the timeout becomes a result.
            cancellationToken.ThrowIfCancellationRequested();
            return new SkillInstallCommandExecutionResult(true, true, null, captured.ToString(), null);
        }

        await pumps;
        return new SkillInstallCommandExecutionResult(true, false, process.ExitCode, captured.ToString(), null);
    }
}
