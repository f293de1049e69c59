/*
 * Starts the executable directly without a shell, passes each argument separately, and races its
 * completion against the caller's token and a timeout from the limits. Stdout is captured up to a
 * byte cap while stderr is drained and discarded; timeout, cancellation or overflow kill the whole
 * process tree. The running process is registered under a lock so Dispose can kill it from another
 * thread, and RunAsync calls KillTree again in its finally block. Results distinguish start
 * failure, normal exit, timeout and oversized output, while caller cancellation is rethrown.
 */
using System.Diagnostics;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace CalsaBex.Application.Services;

/// <summary>
/// Runs Tokscale through an absolute executable path with an argument vector, bounded output and a
/// deterministic kill policy. Disposal reclaims any running process tree.
/// </summary>
public sealed class TokscaleProcessRunner : ITokscaleProcessRunner, IDisposable
{
    private readonly TokscaleProcessLimits _limits;
    private readonly ILogger<TokscaleProcessRunner> _logger;
    private readonly object _activeGate = new();
    /// <summary>
    /// Holds the last process registered by RunAsync; a run clears it only if it still points at
    /// its own process, so one run cannot wipe another's entry.
    /// </summary>
    private Process? _active;
    /// <summary>
    /// Once set, any later start is killed immediately and the call throws ObjectDisposedException.
    /// </summary>
    private bool _disposed;

    public TokscaleProcessRunner(
        TokscaleProcessLimits? limits = null,
        ILogger<TokscaleProcessRunner>? logger = null)
    {
        _limits = limits ?? TokscaleProcessLimits.Default;
        _logger = logger ?? NullLogger<TokscaleProcessRunner>.Instance;
    }

    public async Task<TokscaleProcessResult> RunAsync(
        string executablePath,
        IReadOnlyList<string> arguments,
        CancellationToken cancellationToken)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(executablePath);
        ArgumentNullException.ThrowIfNull(arguments);
        // Relative paths are rejected so the file is never looked up through PATH or the working
        // directory.
        if (!Path.IsPathFullyQualified(executablePath))
            throw new ArgumentException(
                "The Tokscale executable path must be absolute.", nameof(executablePath));

        var startInfo = new ProcessStartInfo
        {
            FileName = executablePath,
            UseShellExecute = false,
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            CreateNoWindow = true,
            WorkingDirectory = _limits.WorkingDirectory
        };
        // ArgumentList passes each entry as one argument, so spaces inside an entry are never
        // split.
        foreach (var argument in arguments)
            startInfo.ArgumentList.Add(argument);

        Process process;
        try
        {
            // A null return is turned into InvalidOperationException so the catch below reports it
            // as StartFailed.
            process = Process.Start(startInfo) ?? throw new InvalidOperationException("Process.Start returned no process.");
        }
        catch (Exception exception) when (exception is System.ComponentModel.Win32Exception
            or InvalidOperationException or FileNotFoundException)
        {
            // Only the exception's type name is logged, not its message.
            _logger.LogWarning("Tokscale could not be started: {ExceptionType}", exception.GetType().Name);
            return new TokscaleProcessResult(TokscaleProcessOutcome.StartFailed, null, string.Empty);
        }

        using (process)
        {
            // Checking _disposed and registering under the same lock as Dispose means a concurrent
            // Dispose either sees this process and kills it, or has already set the flag and this
            // branch kills it.
            lock (_activeGate)
            {
                if (_disposed)
                {
                    KillTree(process);
                    throw new ObjectDisposedException(nameof(TokscaleProcessRunner));
                }

                _active = process;
            }

            try
            {
                return await WaitForRunAsync(process, cancellationToken).ConfigureAwait(false);
            }
            finally
            {
                lock (_activeGate)
                    if (ReferenceEquals(_active, process))
                        _active = null;
                // Runs after every path, including exceptions and cancellation; KillTree does
                // nothing for a process that has already exited.
                KillTree(process);
            }
        }
    }

    public void Dispose()
    {
        Process? active;
        // The active process is taken and cleared under the lock, but killed outside it.
        lock (_activeGate)
        {
            _disposed = true;
            active = _active;
            _active = null;
        }

        if (active is not null)
            KillTree(active);
    }

    private async Task<TokscaleProcessResult> WaitForRunAsync(
        Process process,
        CancellationToken cancellationToken)
    {
        // Close stdin up front so a prompt for input fails fast instead of hanging until the timeout.
        process.StandardInput.Close();
        // The timeout clock starts only once waiting begins, after the process has started.
        using var timeoutSource = new CancellationTokenSource(_limits.Timeout);
        using var linked = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, timeoutSource.Token);
        // Kills the tree as soon as either the caller's token or the timeout fires, which also
        // unblocks the pending pipe reads; disposing removes the callback.
        using var killOnStop = linked.Token.Register(() => KillTree(process));

        // Both pipes are read at the same time so a full stderr buffer cannot stall the process
        // while stdout is being read.
        var stdoutTask = ReadBoundedAsync(process.StandardOutput.BaseStream, _limits.MaxStdoutBytes, linked.Token);
        var stderrTask = DrainAsync(process.StandardError.BaseStream, linked.Token);

        var (stdout, overflow) = await stdoutTask.ConfigureAwait(false);
        // Once the reader stops, nothing empties stdout, so the process is killed rather than left
        // blocked on a full pipe.
        if (overflow)
            KillTree(process);

        await stderrTask.ConfigureAwait(false);

        try
        {
            // On cancellation or timeout the tree is killed and the wait continues for at most the
            // kill grace period.
            await process.WaitForExitAsync(linked.Token).ConfigureAwait(false);
        }
        catch (OperationCanceledException)
        {
            KillTree(process);
            await WaitForKilledExitAsync(process).ConfigureAwait(false);
        }

        // Caller cancellation wins over every other outcome, even a process that exited normally.
        if (cancellationToken.IsCancellationRequested)
            throw new OperationCanceledException(cancellationToken);

        if (overflow)
        {
            _logger.LogWarning("Tokscale output exceeded the cap and the process was stopped.");
            return new TokscaleProcessResult(TokscaleProcessOutcome.OutputTooLarge, null, string.Empty);
        }

        // A process still running after the grace wait is reported as timed out too.
        if (timeoutSource.IsCancellationRequested || !process.HasExited)
        {
            _logger.LogWarning("Tokscale did not finish within the time limit and the process was stopped.");
            return new TokscaleProcessResult(TokscaleProcessOutcome.TimedOut, null, string.Empty);
        }

        // ExitCode is read only here, where the process is known to have exited.
        return new TokscaleProcessResult(TokscaleProcessOutcome.Exited, process.ExitCode, stdout);
    }

    /// <summary>
    /// Grace expiry is swallowed, so this returns whether or not the process exited; HasExited is
    /// checked afterwards.
    /// </summary>
    private async Task WaitForKilledExitAsync(Process process)
    {
        using var grace = new CancellationTokenSource(_limits.KillGrace);
        try
        {
            await process.WaitForExitAsync(grace.Token).ConfigureAwait(false);
        }
        catch (OperationCanceledException)
        {
        }
    }

    /// <summary>
    /// Stops reading once the cap is exceeded so a stdout flood cannot grow memory without bound.
    /// </summary>
    private static async Task<(string Text, bool Overflow)> ReadBoundedAsync(
        Stream stream,
        int maxBytes,
        CancellationToken cancellationToken)
    {
        using var buffer = new MemoryStream();
        var chunk = new byte[16 * 1024];
        try
        {
            int read;
            while ((read = await stream.ReadAsync(chunk, cancellationToken).ConfigureAwait(false)) > 0)
            {
                // The cap is inclusive. Example with 8,388,608: 8,380,000 bytes buffered plus a
                // 16,384 byte chunk gives 8,396,384, which exceeds it, so the partial output is
                // discarded and overflow is reported.
                if (buffer.Length + read > maxBytes)
                    return (string.Empty, true);
                buffer.Write(chunk, 0, read);
            }
        }
        catch (OperationCanceledException)
        {
            // Cancellation and pipe errors return empty text without overflow, leaving the timeout
            // or exit checks to classify the run.
            return (string.Empty, false);
        }
        catch (IOException)
        {
            return (string.Empty, false);
        }

        // GetBuffer avoids a copy, and the length limits decoding to the bytes written; invalid
        // UTF-8 is replaced, not rejected.
        return (System.Text.Encoding.UTF8.GetString(buffer.GetBuffer(), 0, (int)buffer.Length), false);
    }

    private static async Task DrainAsync(Stream stream, CancellationToken cancellationToken)
    {
        // Stderr is read only to keep the pipe from blocking the process; its content is never surfaced.
        var chunk = new byte[4 * 1024];
        try
        {
            while (await stream.ReadAsync(chunk, cancellationToken).ConfigureAwait(false) > 0)
            {
            }
        }
        catch (OperationCanceledException)
        {
        }
        catch (IOException)
        {
        }
    }

    /// <summary>
    /// Kill(true) also stops descendant processes; the caught exceptions cover the process exiting
    /// or becoming unreachable between the check and the kill.
    /// </summary>
    private static void KillTree(Process process)
    {
        try
        {
            if (!process.HasExited)
                process.Kill(true);
        }
        catch (InvalidOperationException)
        {
        }
        catch (System.ComponentModel.Win32Exception)
        {
        }
    }
}
