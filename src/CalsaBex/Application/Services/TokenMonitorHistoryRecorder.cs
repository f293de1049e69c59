/*
 * Each usage snapshot from the monitor is flattened into a history sample record and put on a
 * bounded in-memory channel. A single background task, started in the constructor, drains that
 * channel into the sink one sample at a time. Enqueue never blocks the caller: when 64 samples are
 * waiting, the oldest one is dropped to make room. DisposeAsync stops intake by completing the
 * channel, cancels the writer's token, and then waits for the loop to end.
 */
using System.Threading.Channels;
using Microsoft.Extensions.Logging;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.Orleans;

namespace CalsaBex.Application.Services;

/// <summary>
/// Turns each usage snapshot into a history sample and hands it to the history sink on a
/// background reader, so the monitor's poll never waits for the write. Only the newest samples
/// are kept when the sink falls behind.
/// </summary>
public sealed class TokenMonitorHistoryRecorder : ITokenMonitorHistoryRecorder, IAsyncDisposable
{
    /// <summary>
    /// With DropOldest, a 65th waiting sample evicts the first one, so the queue always holds the
    /// 64 newest samples.
    /// </summary>
    private const int Capacity = 64;

    private readonly ITokenMonitorHistorySink _sink;
    private readonly ILogger<TokenMonitorHistoryRecorder> _logger;
    /// <summary>
    /// SingleReader matches the one WriteLoopAsync reader. Because of DropOldest, TryWrite succeeds
    /// even on a full queue.
    /// </summary>
    private readonly Channel<TokenMonitorHistorySampleRecord> _queue =
        Channel.CreateBounded<TokenMonitorHistorySampleRecord>(new BoundedChannelOptions(Capacity)
        {
            FullMode = BoundedChannelFullMode.DropOldest,
            SingleReader = true
        });
    /// <summary>
    /// This token cancels both the reader's wait for samples and a sink write that is in progress.
    /// </summary>
    private readonly CancellationTokenSource _stopping = new();
    private readonly Task _writer;

    public TokenMonitorHistoryRecorder(
        ITokenMonitorHistorySink sink,
        ILogger<TokenMonitorHistoryRecorder> logger)
    {
        _sink = sink ?? throw new ArgumentNullException(nameof(sink));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        // The loop begins at construction and runs until DisposeAsync cancels it, so no separate
        // start call is needed.
        _writer = Task.Run(WriteLoopAsync);
    }

    /// <summary>
    /// The flag is 0 while live and 1 after the first DisposeAsync. Interlocked.Exchange lets only
    /// one dispose go on.
    /// </summary>
    private int _disposed;

    public void Enqueue(TokenMonitorUsageSnapshotDto snapshot)
    {
        ArgumentNullException.ThrowIfNull(snapshot);
        // The TryWrite result is ignored. With DropOldest it returns false only once DisposeAsync
        // has completed the writer, so a snapshot enqueued after disposal is dropped silently.
        _queue.Writer.TryWrite(ToSample(snapshot));
    }

    public async ValueTask DisposeAsync()
    {
        // The container disposes the recorder once for each of its two registrations.
        if (Interlocked.Exchange(ref _disposed, 1) == 1)
        {
            return;
        }

        // The channel is completed before cancelling, so no new samples are accepted while the
        // loop winds down.
        _queue.Writer.TryComplete();
        await _stopping.CancelAsync().ConfigureAwait(false);
        try
        {
            // Cancelling the token makes ReadAllAsync throw OperationCanceledException, which is
            // expected here and swallowed.
            await _writer.ConfigureAwait(false);
        }
        catch (OperationCanceledException)
        {
        }

        // The token source is disposed only after the writer has finished, because the loop still
        // reads its token until then.
        _stopping.Dispose();
    }

    /// <summary>
    /// Totals and cost are copied only for an ok snapshot; any other status stores null rather than
    /// the snapshot's placeholder values. A snapshot without a read time is stamped with the
    /// current UTC time.
    /// </summary>
    internal static TokenMonitorHistorySampleRecord ToSample(TokenMonitorUsageSnapshotDto snapshot)
    {
        var sample = new TokenMonitorHistorySampleRecord
        {
            ObservedAtUtc = snapshot.ReadAtUtc ?? DateTimeOffset.UtcNow,
            Source = snapshot.Source,
            Status = snapshot.Status,
            FailureReason = snapshot.FailureReason,
            DateKey = snapshot.DateKey,
            TotalTokens = snapshot.Status == TokenMonitorUsageStatus.ok ? snapshot.TotalTokens : null,
            CostUsd = snapshot.Status == TokenMonitorUsageStatus.ok ? snapshot.CostUsd : null,
            QuotaSource = snapshot.QuotaSource,
            QuotaStatus = snapshot.QuotaStatus,
            QuotaFailureReason = snapshot.QuotaFailureReason
        };
        AddPeriod(sample, "today", snapshot.Periods?.Today);
        AddPeriod(sample, "month", snapshot.Periods?.Month);
        AddPeriod(sample, "allTime", snapshot.Periods?.AllTime);
        // Null Limits gives no windows. Otherwise one record is added per window of each provider,
        // so 2 providers with 3 windows each give 6 records.
        foreach (var provider in snapshot.Limits?.Providers ?? [])
        {
            foreach (var window in provider.Windows)
            {
                // The provider's own update time wins; otherwise the Limits-level time is used.
                // Limits cannot be null here because the providers came from it.
                sample.Windows.Add(new TokenMonitorHistoryWindowRecord
                {
                    Provider = provider.Provider,
                    PlanLabel = provider.PlanLabel,
                    ProviderStatus = provider.Status,
                    Kind = window.Kind,
                    Label = window.Label,
                    WindowMinutes = window.WindowMinutes,
                    UsedPercent = window.UsedPercent,
                    RemainingPercent = window.RemainingPercent,
                    ResetsAtUtc = window.ResetsAtUtc,
                    SourceUpdatedAtUtc = provider.UpdatedAtUtc ?? snapshot.Limits!.UpdatedAtUtc
                });
            }
        }

        return sample;
    }

    /// <summary>
    /// A null period adds nothing, so Periods holds zero to three entries, named "today", "month"
    /// and "allTime".
    /// </summary>
    private static void AddPeriod(TokenMonitorHistorySampleRecord sample, string name, TokenMonitorPeriodDto? period)
    {
        if (period is null)
        {
            return;
        }

        sample.Periods.Add(new TokenMonitorHistoryPeriodRecord
        {
            Period = name,
            TotalTokens = period.TotalTokens,
            CostUsd = period.CostUsd,
            CacheReadTokens = period.CacheReadTokens,
            CacheWriteTokens = period.CacheWriteTokens,
            OutputTokens = period.OutputTokens,
            TimedTokens = period.TimedTokens,
            TimedOutputTokens = period.TimedOutputTokens,
            TimedDurationMs = period.TimedDurationMs
        });
    }

    private async Task WriteLoopAsync()
    {
        var token = _stopping.Token;
        await foreach (var sample in _queue.Reader.ReadAllAsync(token).ConfigureAwait(false))
        {
            try
            {
                await _sink.RecordAsync(sample, token).ConfigureAwait(false);
            }
            catch (OperationCanceledException) when (token.IsCancellationRequested)
            {
                // Cancellation during a write ends the loop only when it came from disposal. Any
                // other cancellation falls through to the general catch and is logged.
                return;
            }
            catch (Exception ex)
            {
                // A failed write loses this sample only; the next snapshot is still recorded.
                _logger.LogWarning(ex, "Token monitor history sample could not be recorded.");
            }
        }
    }
}
