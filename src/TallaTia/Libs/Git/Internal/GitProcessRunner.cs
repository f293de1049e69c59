/*
 * Launches one git process per request, passing arguments as a list rather than a command string,
 * feeding optional standard input, and collecting standard output and error as UTF-8 text.
 * RunAsync sets a fixed non-interactive, C-locale environment, then applies the overrides given to
 * the constructor, which are shared by every run. The request timeout and the caller's token are
 * linked: caller cancellation kills the process tree and throws, while the timeout kills it and
 * returns an outcome marked TimedOut.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.Text;

namespace TallaTia.Libs.Git.Internal;

/// <summary>
/// Runs local git commands with argument-list process APIs.
/// </summary>
internal sealed class GitProcessRunner
{
    /// <summary>
    /// UTF-8 without a byte order mark, so text written to git's stdin does not begin with BOM
    /// bytes.
    /// </summary>
    private static readonly UTF8Encoding Utf8WithoutBom = new(false);
    /// <summary>
    /// How long to wait for a killed process to exit before giving up on the wait.
    /// </summary>
    private static readonly TimeSpan ExitGrace = TimeSpan.FromSeconds(5);
    /// <summary>
    /// Upper bound on waiting for the stream readers; a reader still busy after this yields empty
    /// text.
    /// </summary>
    private static readonly TimeSpan StreamDrainTimeout = TimeSpan.FromSeconds(10);
    private readonly IReadOnlyDictionary<string, string?>? _environmentOverrides;
    private int _startedCount;

    public GitProcessRunner(IReadOnlyDictionary<string, string?>? environmentOverrides)
    {
        _environmentOverrides = environmentOverrides;
    }

    /// <summary>
    /// The count is incremented before Start is called, so a failed launch still counts; it is read
    /// with Volatile for callers on other threads.
    /// </summary>
    public int StartedCount => Volatile.Read(ref _startedCount);

    public async Task<GitProcessOutcome> RunAsync(
        GitProcessRequest request,
        CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(request);
        cancellationToken.ThrowIfCancellationRequested();

        // Stdin is always redirected, so git can never wait on a console; WriteStandardInputAsync
        // closes it even when there is no input.
        var startInfo = new ProcessStartInfo
        {
            FileName = request.Executable,
            WorkingDirectory = request.WorkingDirectory ?? Environment.CurrentDirectory,
            UseShellExecute = false,
            CreateNoWindow = true,
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            StandardInputEncoding = Utf8WithoutBom,
            StandardOutputEncoding = Utf8WithoutBom,
            StandardErrorEncoding = Utf8WithoutBom
        };

        // ArgumentList hands each item to the process as one argument, so spaces or quotes in
        // paths need no escaping.
        foreach (var argument in request.Arguments)
        {
            startInfo.ArgumentList.Add(argument);
        }

        ApplyEnvironment(startInfo.Environment, request.ReadOnly);
        using var process = new Process { StartInfo = startInfo };

        Interlocked.Increment(ref _startedCount);

        try
        {
            if (!process.Start())
            {
                return new GitProcessOutcome(-1, string.Empty, string.Empty, false, "git did not start.");
            }
        }
        catch (Win32Exception exception)
        {
            // A launch failure, such as a missing executable, becomes an outcome with LaunchError
            // set instead of an exception; Unavailable stays false here.
            return new GitProcessOutcome(-1, string.Empty, string.Empty, false, exception.Message);
        }

        // Both streams are read concurrently, before waiting for exit, so a full pipe cannot stall
        // git while the other stream is awaited.
        var stdoutTask = process.StandardOutput.ReadToEndAsync();
        var stderrTask = process.StandardError.ReadToEndAsync();
        var stdinTask = WriteStandardInputAsync(process, request.StandardInput);

        using var timeoutSource = new CancellationTokenSource(request.Timeout);
        // The linked token fires on either caller cancellation or the request timeout; the catch
        // below tells them apart by checking the caller's token.
        using var linkedSource = CancellationTokenSource.CreateLinkedTokenSource(
            cancellationToken,
            timeoutSource.Token);

        var timedOut = false;
        try
        {
            await process.WaitForExitAsync(linkedSource.Token).ConfigureAwait(false);
        }
        catch (OperationCanceledException)
        {
            // The process is killed and the readers drained before deciding which token fired, so
            // no child outlives the call in either case.
            await KillProcessTreeAsync(process).ConfigureAwait(false);
            await DrainAsync(stdoutTask, stderrTask, stdinTask).ConfigureAwait(false);

            // If both fired, caller cancellation wins and an exception is thrown instead of a
            // timeout outcome.
            if (cancellationToken.IsCancellationRequested)
            {
                throw new OperationCanceledException(cancellationToken);
            }

            timedOut = true;
        }

        var stdout = await ReadOutputAsync(stdoutTask).ConfigureAwait(false);
        var stderr = await ReadOutputAsync(stderrTask).ConfigureAwait(false);

        // A timed-out run reports ExitCode -1 together with whatever output was read.
        return timedOut
            ? new GitProcessOutcome(-1, stdout, stderr, true)
            : new GitProcessOutcome(process.ExitCode, stdout, stderr);
    }

    private void ApplyEnvironment(
        IDictionary<string, string?> environment,
        bool readOnly)
    {
        // These disable terminal credential prompts and Git Credential Manager's interactive UI,
        // so a run cannot block on user input; the C locale keeps git's messages untranslated.
        environment["GIT_TERMINAL_PROMPT"] = "0";
        environment["GCM_INTERACTIVE"] = "never";
        environment["LC_ALL"] = "C";
        environment["LANG"] = "C";

        if (readOnly)
        {
            // GIT_OPTIONAL_LOCKS=0 lets git skip optional lock writes, such as the index refresh
            // during status, so read-only commands do not contend with other git processes.
            environment["GIT_OPTIONAL_LOCKS"] = "0";
        }

        if (_environmentOverrides is null)
        {
            return;
        }

        // Overrides are applied after the defaults and can replace them; a null value removes the
        // variable from the child environment.
        foreach (var (key, value) in _environmentOverrides)
        {
            if (value is null)
            {
                environment.Remove(key);
            }
            else
            {
                environment[key] = value;
            }
        }
    }

    /// <summary>
    /// Stdin is always closed so git sees end of input; an IOException, as when git exits before
    /// reading, is swallowed.
    /// </summary>
    private static async Task WriteStandardInputAsync(Process process, string? standardInput)
    {
        try
        {
            if (standardInput is null)
            {
                process.StandardInput.Close();
                return;
            }

            await process.StandardInput.WriteAsync(standardInput).ConfigureAwait(false);
            await process.StandardInput.FlushAsync().ConfigureAwait(false);
            process.StandardInput.Close();
        }
        catch (IOException)
        {
        }
    }

    /// <summary>
    /// Kill errors from a process that has already exited are ignored, and the wait afterwards is
    /// capped at ExitGrace, with its timeout swallowed.
    /// </summary>
    private static async Task KillProcessTreeAsync(Process process)
    {
        try
        {
            if (!process.HasExited)
            {
                process.Kill(entireProcessTree: true);
            }
        }
        catch (InvalidOperationException)
        {
        }
        catch (Win32Exception)
        {
        }

        try
        {
            await process.WaitForExitAsync(CancellationToken.None)
                .WaitAsync(ExitGrace)
                .ConfigureAwait(false);
        }
        catch (TimeoutException)
        {
        }
    }

    /// <summary>
    /// Waits up to StreamDrainTimeout for all three stream tasks; readers still running are awaited
    /// again by ReadOutputAsync.
    /// </summary>
    private static async Task DrainAsync(Task<string> stdout, Task<string> stderr, Task stdin)
    {
        try
        {
            await Task.WhenAll(stdout, stderr, stdin).WaitAsync(StreamDrainTimeout).ConfigureAwait(false);
        }
        catch (TimeoutException)
        {
        }
    }

    /// <summary>
    /// A stream that does not finish within StreamDrainTimeout counts as empty output instead of
    /// failing the run.
    /// </summary>
    private static async Task<string> ReadOutputAsync(Task<string> task)
    {
        try
        {
            return await task.WaitAsync(StreamDrainTimeout).ConfigureAwait(false);
        }
        catch (TimeoutException)
        {
            return string.Empty;
        }
    }
}
