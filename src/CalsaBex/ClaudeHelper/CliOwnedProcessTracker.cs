using System.Diagnostics;
using CalsaBex.ClaudeHelper.Configuration;
using Microsoft.Extensions.Options;
using TallaTia.Libs.Providers.Runtime;

namespace CalsaBex.ClaudeHelper;

/// <summary>
/// Records each agent CLI process the providers start in the owned-process state file and drops
/// the record once the process has exited, so that <see cref="CliProcessOwnershipStartupInitializer"/>
/// can end what a crashed host left running. Nothing is recorded while persistence is disabled.
/// </summary>
public sealed class CliOwnedProcessTracker : ICliProcessOwnershipTracker
{
    private readonly IOptions<CliProcessOwnershipOptions> _options;
    private readonly SemaphoreSlim _gate = new(1, 1);

    public CliOwnedProcessTracker(IOptions<CliProcessOwnershipOptions> options)
    {
        _options = options;
    }

    public async Task TrackAsync(Process process, string executablePath, string? workingDirectory)
    {
        var stateFilePath = _options.Value.StateFilePath;
        if (!_options.Value.PersistenceEnabled || string.IsNullOrWhiteSpace(stateFilePath))
        {
            return;
        }

        CliOwnedProcessRecord record;
        try
        {
            record = new CliOwnedProcessRecord(process.Id, process.StartTime.ToUniversalTime(), executablePath, workingDirectory);
        }
        catch (Exception exception) when (exception is InvalidOperationException or System.ComponentModel.Win32Exception)
        {
            // The process has already exited: there is nothing left to own.
            return;
        }

        await UpdateAsync(stateFilePath, records => records.Add(record)).ConfigureAwait(false);
        _ = DropWhenExitedAsync(process, stateFilePath, record);
    }

    private async Task DropWhenExitedAsync(Process process, string stateFilePath, CliOwnedProcessRecord record)
    {
        await process.WaitForExitAsync().ConfigureAwait(false);
        await UpdateAsync(stateFilePath, records => records.Remove(record)).ConfigureAwait(false);
    }

    private async Task UpdateAsync(string stateFilePath, Action<List<CliOwnedProcessRecord>> change)
    {
        await _gate.WaitAsync().ConfigureAwait(false);
        try
        {
            var records = await CliOwnedProcessStateFile.ReadAsync(stateFilePath, CancellationToken.None).ConfigureAwait(false);
            change(records);
            await CliOwnedProcessStateFile.WriteAsync(stateFilePath, records, CancellationToken.None).ConfigureAwait(false);
        }
        finally
        {
            _gate.Release();
        }
    }
}
