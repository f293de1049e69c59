/*
 * Records token-monitor history samples through a TokenMonitorHistoryWriter and keeps that writer
 * maintained on timers. Each sample is passed to the writer together with the current time from
 * the grain's clock. One timer asks the writer every minute for a non-forced flush of pending
 * data. A second timer prunes first one minute after activation and then every six hours. On
 * deactivation both timers are stopped and a forced flush runs. Every failure is logged at debug
 * level by exception type only and is not rethrown.
 */
using Microsoft.Extensions.Logging;
using CalsaBex.Application.Contracts.Configuration;
using CalsaBex.Application.Services;

namespace CalsaBex.Orleans;

internal sealed class TokenMonitorHistoryGrain : Grain, ITokenMonitorHistoryGrain
{
    private static readonly TimeSpan FlushInterval = TimeSpan.FromMinutes(1);
    private static readonly TimeSpan PruneInterval = TimeSpan.FromHours(6);

    private readonly TokenMonitorHistoryWriter _writer;
    private readonly TimeProvider _clock;
    private Microsoft.Extensions.Logging.ILogger<TokenMonitorHistoryGrain> _logger;

    private IGrainTimer? _flushTimer;
    private IGrainTimer? _pruneTimer;

    public TokenMonitorHistoryGrain(
        TokenMonitorHistoryStore store,
        TokenMonitorHistoryOptions options,
        Microsoft.Extensions.Logging.ILogger<TokenMonitorHistoryGrain> logger,
        TimeProvider? timeProvider = null)
    {
        _logger = logger;
        _writer = new TokenMonitorHistoryWriter(store, options);
        // Every writer call takes its time from this clock, which falls back to the system clock
        // when none is injected.
        _clock = timeProvider ?? TimeProvider.System;
    }

    public override Task OnActivateAsync(CancellationToken cancellationToken)
    {
        _flushTimer = this.RegisterGrainTimer(OnFlushTimerAsync, FlushInterval, FlushInterval);
        // The due time reuses FlushInterval, so the first prune runs one minute after activation.
        _pruneTimer = this.RegisterGrainTimer(OnPruneTimerAsync, FlushInterval, PruneInterval);
        return Task.CompletedTask;
    }

    public async Task RecordAsync(TokenMonitorHistorySampleRecord sample)
    {
        try
        {
            await _writer.RecordAsync(sample, _clock.GetUtcNow());
        }
        catch (Exception ex)
        {
            // Callers never see a write failure, and the exception message is left out of the log.
            _logger.LogDebug("TokenMonitor history write failed ({ExceptionType}).", ex.GetType().Name);
        }
    }

    public override async Task OnDeactivateAsync(DeactivationReason reason, CancellationToken cancellationToken)
    {
        _flushTimer?.Dispose();
        _pruneTimer?.Dispose();
        _flushTimer = null;
        _pruneTimer = null;

        try
        {
            await _writer.FlushPendingAsync(_clock.GetUtcNow(), force: true, cancellationToken);
        }
        catch (Exception ex)
        {
            _logger.LogDebug("TokenMonitor history flush on deactivation failed ({ExceptionType}).", ex.GetType().Name);
        }
    }

    private async Task OnFlushTimerAsync(CancellationToken cancellationToken)
    {
        try
        {
            await _writer.FlushPendingAsync(_clock.GetUtcNow(), force: false, cancellationToken);
        }
        catch (Exception ex)
        {
            _logger.LogDebug("TokenMonitor history flush failed ({ExceptionType}).", ex.GetType().Name);
        }
    }

    private async Task OnPruneTimerAsync(CancellationToken cancellationToken)
    {
        try
        {
            await _writer.PruneAsync(_clock.GetUtcNow(), cancellationToken);
        }
        catch (Exception ex)
        {
            _logger.LogDebug("TokenMonitor history prune failed ({ExceptionType}).", ex.GetType().Name);
        }
    }
}
