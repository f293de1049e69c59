/*
 * Produces a usage read for one local date by locating tokscale, running it with a fixed offline
 * JSON query limited to that date, and handing its stdout to the report parser. A missing
 * executable gives a notInstalled result; a nonzero exit, a timeout, oversized output or any other
 * outcome gives readFailed with a reason. The semaphore wraps the whole locate, run and parse
 * cycle.
 */
using System.Globalization;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using CalsaBex.Application.Contracts.Dto;

namespace CalsaBex.Application.Services;

/// <summary>
/// On-demand adapter: resolve → run → parse inside one invocation. It holds no background work;
/// concurrent callers are serialized so only one run is in flight at a time.
/// </summary>
public sealed class TokenMonitorTokscaleReader : ITokenMonitorTokscaleReader
{
    /// <summary>
    /// Formatted with the invariant culture, so the key is a four-digit year, month and day
    /// regardless of the user's locale, and the same string goes to both the arguments and the
    /// parser.
    /// </summary>
    private const string DateFormat = "yyyy-MM-dd";

    private readonly TokenMonitorTokscaleLocator _locator;
    private readonly ITokscaleProcessRunner _runner;
    private readonly TimeProvider _timeProvider;
    private readonly ILogger<TokenMonitorTokscaleReader> _logger;
    /// <summary>
    /// Initial and maximum count of one makes this a single-holder async lock.
    /// </summary>
    private readonly SemaphoreSlim _gate = new(1, 1);

    public TokenMonitorTokscaleReader(
        TokenMonitorTokscaleLocator locator,
        ITokscaleProcessRunner runner,
        TimeProvider? timeProvider = null,
        ILogger<TokenMonitorTokscaleReader>? logger = null)
    {
        _locator = locator ?? throw new ArgumentNullException(nameof(locator));
        _runner = runner ?? throw new ArgumentNullException(nameof(runner));
        _timeProvider = timeProvider ?? TimeProvider.System;
        _logger = logger ?? NullLogger<TokenMonitorTokscaleReader>.Instance;
    }

    public async Task<TokenMonitorUsageReadResult> ReadAsync(
        DateOnly localDate,
        CancellationToken cancellationToken = default)
    {
        // Serializing callers keeps parallel invocations from multiplying the subprocess count.
        await _gate.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            var requestedDate = localDate;
            // Trace: the caller asks for day D and the run ends after midnight, so now is D+1;
            // attempt 0 mismatches, requestedDate becomes D+1, and attempt 1 returns
            // unconditionally. At most two runs happen, and the result may then be for the new day
            // rather than the one passed in.
            for (var attempt = 0; ; attempt++)
            {
                var result = await ReadOnceAsync(requestedDate, cancellationToken).ConfigureAwait(false);
                // The date is taken after the run completes, which is what exposes a day change
                // during the run.
                var now = CurrentLocalDate();
                if (now == requestedDate || attempt >= 1)
                    return result;

                // A midnight boundary passed while the run was in flight; re-read only once for the new day.
                requestedDate = now;
            }
        }
        finally
        {
            // Released in finally so an exception or cancellation inside a run does not lock out
            // later callers; a cancelled WaitAsync throws before the try, so no release is owed.
            _gate.Release();
        }
    }

    private async Task<TokenMonitorUsageReadResult> ReadOnceAsync(
        DateOnly date,
        CancellationToken cancellationToken)
    {
        // Resolved on every run rather than cached.
        var executablePath = await _locator.ResolveAsync(cancellationToken).ConfigureAwait(false);
        if (executablePath is null)
            return new TokenMonitorUsageReadResult(
                TokenMonitorUsageStatus.notInstalled, null, null, null,
                TokenMonitorUsageSource.tokscale, null, null, null);

        // The same key is passed to both --since and --until, so the query covers exactly one day.
        var dateKey = date.ToString(DateFormat, CultureInfo.InvariantCulture);

        // Stable, secret-free argument vector.
        var arguments = new[]
        {
            "--offline",
            "--json",
            "--since", dateKey,
            "--until", dateKey,
        };

        var processResult = await _runner.RunAsync(executablePath, arguments, cancellationToken)
            .ConfigureAwait(false);

        // StartFailed and any other value fall through to default; only TimedOut maps to the
        // timedOut reason.
        switch (processResult.Outcome)
        {
            case TokscaleProcessOutcome.Exited:
                if (processResult.ExitCode == 0)
                {
                    _logger.LogDebug("Tokscale run finished with exit code 0.");
                    // The parser receives the same date key that bounded the query.
                    return TokenMonitorTokscaleReportParser.Parse(processResult.StandardOutput, dateKey);
                }

                _logger.LogWarning("Tokscale run finished with a nonzero exit code.");
                return Failed(TokenMonitorFailureReason.processFailed);
            case TokscaleProcessOutcome.TimedOut:
                return Failed(TokenMonitorFailureReason.timedOut);
            case TokscaleProcessOutcome.OutputTooLarge:
                return Failed(TokenMonitorFailureReason.processFailed);
            default:
                return Failed(TokenMonitorFailureReason.processFailed);
        }
    }

    /// <summary>
    /// Uses the provider's local time, so the date follows its time zone, not UTC.
    /// </summary>
    private DateOnly CurrentLocalDate() =>
        DateOnly.FromDateTime(_timeProvider.GetLocalNow().DateTime);

    private static TokenMonitorUsageReadResult Failed(TokenMonitorFailureReason reason) =>
        new TokenMonitorUsageReadResult(
            TokenMonitorUsageStatus.readFailed, null, null, null,
            TokenMonitorUsageSource.tokscale, reason, null, null);
}
