using System.Text.Json;
using CalsaBex.ClaudeHelper.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace CalsaBex.ClaudeHelper.AI.Providers;

/// <summary>
/// Before a failed Codex run is retried, ends the Codex process this host recorded for the same
/// executable and working directory, so the retry does not run beside a leftover, and removes its
/// record from the owned-process state file.
/// </summary>
public sealed class CodexOwnedProcessCleanupCoordinator
{
    private static readonly TimeSpan ExitWait = TimeSpan.FromSeconds(10);

    private readonly IOptions<CliProcessOwnershipOptions> _options;
    private readonly ILogger<CodexOwnedProcessCleanupCoordinator> _logger;

    public CodexOwnedProcessCleanupCoordinator(
        IOptions<CliProcessOwnershipOptions> options,
        ILogger<CodexOwnedProcessCleanupCoordinator> logger)
    {
        _options = options;
        _logger = logger;
    }

    /// <summary>
    /// Returns true when a recorded process was ended. Nothing is ended when no record, or more
    /// than one, matches.
    /// </summary>
    public async Task<bool> CleanupForRetryAsync(string executablePath, string? workingDirectory, CancellationToken cancellationToken)
    {
        var stateFilePath = _options.Value.StateFilePath;
        // When persistence is off or no state file path is set, nothing is ended and the file is
        // not touched.
        if (!_options.Value.PersistenceEnabled || string.IsNullOrWhiteSpace(stateFilePath))
        {
            return false;
        }

        // A match needs an exact ordinal match of both the executable path and the working
        // directory. A null working directory matches only a null one.
        var candidates = (await ReadOwnedProcessesAsync(stateFilePath, cancellationToken).ConfigureAwait(false))
            .Where(record => string.Equals(record.ExecutablePath, executablePath, StringComparison.Ordinal)
                             && string.Equals(record.WorkingDirectory, workingDirectory, StringComparison.Ordinal))
            .ToList();
        // With zero or several matches, nothing is ended and the state file is left as it is.
        if (candidates.Count != 1)
        {
            if (candidates.Count > 1)
            {
                _logger.LogWarning(
                    "Multiple Codex owned-process candidates matched retry cleanup scope. executablePath={ExecutablePath}, workingDirectory={WorkingDirectory}, candidateCount={CandidateCount}",
                    executablePath,
                    workingDirectory,
                    candidates.Count);
            }

            return false;
        }

        var record = candidates[0];
        var ended = false;
        using (var process = CliOwnedProcessStateFile.TryGetLiveProcess(record))
        {
            if (process is not null)
            {
                // The whole process tree is ended, then there is a wait of up to ExitWait. A
                // timeout is logged and returns false. Cancellation by the caller propagates, and
                // the record is kept.
                process.Kill(entireProcessTree: true);
                using var wait = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
                wait.CancelAfter(ExitWait);
                try
                {
                    await process.WaitForExitAsync(wait.Token).ConfigureAwait(false);
                    ended = true;
                }
                catch (OperationCanceledException) when (!cancellationToken.IsCancellationRequested)
                {
                    _logger.LogWarning("Timed out waiting for Codex owned process {Pid} to exit during retry cleanup.", record.Pid);
                }
            }
        }

        // The file is read again so that records written during the wait survive. The matched
        // record is removed even when no live process was found or the wait timed out.
        var remaining = (await ReadOwnedProcessesAsync(stateFilePath, cancellationToken).ConfigureAwait(false))
            .Where(candidate => candidate != record)
            .ToList();
        await CliOwnedProcessStateFile.WriteAsync(stateFilePath, remaining, cancellationToken).ConfigureAwait(false);
        return ended;
    }

    private async Task<List<CliOwnedProcessRecord>> ReadOwnedProcessesAsync(string stateFilePath, CancellationToken cancellationToken)
    {
        try
        {
            return await CliOwnedProcessStateFile.ReadAsync(stateFilePath, cancellationToken).ConfigureAwait(false);
        }
        catch (JsonException)
        {
            _logger.LogWarning("Deleting corrupted owned-process state file at {StateFilePath} during Codex retry cleanup.", stateFilePath);
            // A corrupt file is deleted and read as empty. On the second read, this means the
            // write that follows starts an empty file.
            File.Delete(stateFilePath);
            return [];
        }
    }
}
