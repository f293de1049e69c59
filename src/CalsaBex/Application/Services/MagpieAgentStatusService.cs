/*
 * Turns one run of 'magpie ls' into a status for each executor. The CLI output is parsed into rows
 * keyed by executor id, and each mapped executor is marked connected when it has a row and not
 * connected when it has none. GetStatusesAsync runs the CLI once and builds a status for every
 * supported executor id. GetStatusAsync skips the CLI entirely for an id without a mapping. Only
 * an InvalidOperationException from running or parsing is treated as a CLI failure, which makes
 * every mapped status unknown.
 */
using Microsoft.Extensions.Logging;
using CalsaBex.Application.Contracts.Dto;

namespace CalsaBex.Application.Services;

/// <summary>
/// Which executors Magpie manages, from the table of 'magpie ls'. An executor listed there is
/// connected; when the CLI cannot be run every status is unknown, with the failure as the reason.
/// </summary>
public sealed class MagpieAgentStatusService
{
    private readonly IMagpieLocalState _localState;
    private readonly TimeProvider _timeProvider;
    private readonly ILogger<MagpieAgentStatusService> _logger;

    public MagpieAgentStatusService(IMagpieLocalState localState, TimeProvider timeProvider,
        ILogger<MagpieAgentStatusService> logger)
    {
        _localState = localState;
        _timeProvider = timeProvider;
        _logger = logger;
    }

    public async Task<IReadOnlyDictionary<string, MagpieExecutorStatusDto>> GetStatusesAsync(
        CancellationToken cancellationToken = default)
    {
        // One CLI run and one timestamp are shared by all executors in the dictionary.
        var (rows, failure) = await ReadRowsAsync(cancellationToken);
        var checkedAt = _timeProvider.GetUtcNow();
        // Lookups in the returned dictionary ignore case, so "Claude" and "claude" find the same
        // status.
        return MagpieAgentMapping.SupportedExecutorIds.ToDictionary(
            executorId => executorId,
            executorId => Build(MagpieAgentMapping.Resolve(executorId), rows, failure, checkedAt),
            StringComparer.OrdinalIgnoreCase);
    }

    public async Task<MagpieExecutorStatusDto> GetStatusAsync(string? executorId, CancellationToken cancellationToken = default)
    {
        var resolution = MagpieAgentMapping.Resolve(executorId);
        // An unmapped executor is answered without running the CLI at all.
        if (resolution.Identity is null)
        {
            return Build(resolution, null, null, _timeProvider.GetUtcNow());
        }

        var (rows, failure) = await ReadRowsAsync(cancellationToken);
        return Build(resolution, rows, failure, _timeProvider.GetUtcNow());
    }

    private async Task<(IReadOnlyDictionary<string, MagpieLsRow>? Rows, string? Failure)> ReadRowsAsync(
        CancellationToken cancellationToken)
    {
        try
        {
            return (MagpieLsParser.Parse(await _localState.RunMagpieLsAsync(cancellationToken)), null);
        }
        catch (InvalidOperationException exception)
        {
            // The failure is logged at debug level only. Its message travels on as the Reason of
            // each status.
            _logger.LogDebug("Magpie executor status unknown: {Reason}", exception.Message);
            return (null, exception.Message);
        }
    }

    private static MagpieExecutorStatusDto Build(
        MagpieExecutorResolution resolution,
        IReadOnlyDictionary<string, MagpieLsRow>? rows,
        string? failure,
        DateTimeOffset checkedAt)
    {
        // Three cases are checked in order: no mapping gives unknown and unsupported, a failed CLI
        // run gives unknown and supported, and otherwise the executor is connected or not.
        var identity = resolution.Identity;
        if (identity is null)
        {
            return new MagpieExecutorStatusDto
            {
                ExecutorId = resolution.RequestedExecutorId,
                Supported = false,
                Status = MagpieExecutorStatuses.Unknown,
                Reason = "Executor has no Magpie Agent mapping.",
                CheckedAtUtc = checkedAt
            };
        }

        // Rows are null only when the CLI failed. The status is then unknown rather than not
        // connected, because nothing was learned.
        if (rows is null)
        {
            return new MagpieExecutorStatusDto
            {
                ExecutorId = identity.ExecutorId,
                Supported = true,
                Status = MagpieExecutorStatuses.Unknown,
                MagpieAgentId = identity.MagpieAgentId,
                Reason = failure,
                CheckedAtUtc = checkedAt
            };
        }

        // Rows are looked up by the executor id, not the Magpie agent id. The model and config
        // path are filled only when a row exists.
        var connected = rows.TryGetValue(identity.ExecutorId, out var row);
        return new MagpieExecutorStatusDto
        {
            ExecutorId = identity.ExecutorId,
            Supported = true,
            Status = connected ? MagpieExecutorStatuses.Connected : MagpieExecutorStatuses.NotConnected,
            Connected = connected,
            MagpieAgentId = identity.MagpieAgentId,
            MagpieModel = row?.Model,
            ConfigFilePath = row?.ConfigPath,
            Reason = connected ? null : "Magpie does not manage this executor.",
            CheckedAtUtc = checkedAt
        };
    }
}
