/*
 * Recovers at startup from an earlier host run. It reads the owned-process state file, kills each
 * process in it that is still live together with its child tree, and waits for each one to exit.
 * It then rewrites the file as an empty list and returns how many processes it ended. It does
 * nothing when persistence is off or no path is set. Whether a record still names the same live
 * process is decided by CliOwnedProcessStateFile.TryGetLiveProcess, which also compares the
 * recorded start time.
 */
using System.Text.Json;
using CalsaBex.ClaudeHelper.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace CalsaBex.ClaudeHelper;

/// <summary>
/// At start, ends the agent CLI processes that a previous host session recorded as its own and
/// left running, and clears the state file.
/// </summary>
public sealed class CliProcessOwnershipStartupInitializer
{
    private readonly IOptions<CliProcessOwnershipOptions> _options;
    private readonly ILogger<CliProcessOwnershipStartupInitializer> _logger;

    public CliProcessOwnershipStartupInitializer(
        IOptions<CliProcessOwnershipOptions> options,
        ILogger<CliProcessOwnershipStartupInitializer> logger)
    {
        _options = options;
        _logger = logger;
    }

    /// <summary>
    /// Returns how many orphaned processes were ended.
    /// </summary>
    public async Task<int> InitializeAsync(CancellationToken cancellationToken)
    {
        var options = _options.Value;
        if (!options.PersistenceEnabled || string.IsNullOrWhiteSpace(options.StateFilePath))
        {
            _logger.LogDebug("Skipping CLI owned-process recovery because persistence is disabled.");
            return 0;
        }

        List<CliOwnedProcessRecord> records;
        try
        {
            records = await CliOwnedProcessStateFile.ReadAsync(options.StateFilePath, cancellationToken).ConfigureAwait(false);
        }
        catch (JsonException)
        {
            // A corrupted file is treated as empty, so startup goes on without killing anything;
            // the existing file is still overwritten below.
            records = [];
        }

        var recovered = 0;
        foreach (var record in records)
        {
            // The using disposes each Process handle at the end of its iteration, whether or not
            // the process was killed.
            using var process = CliOwnedProcessStateFile.TryGetLiveProcess(record);
            if (process is null)
            {
                continue;
            }

            // Kills the whole tree, so child processes the CLI started do not outlive it.
            process.Kill(entireProcessTree: true);
            await process.WaitForExitAsync(cancellationToken).ConfigureAwait(false);
            recovered++;
        }

        // Rewritten only when the file exists, so a first start with no file does not create one.
        if (File.Exists(options.StateFilePath))
        {
            await CliOwnedProcessStateFile.WriteAsync(options.StateFilePath, [], cancellationToken).ConfigureAwait(false);
        }

        _logger.LogInformation(
            "CLI owned-process recovery completed. recoveredCount={RecoveredCount}, stateFilePath={StateFilePath}",
            recovered,
            options.StateFilePath);
        return recovered;
    }
}
