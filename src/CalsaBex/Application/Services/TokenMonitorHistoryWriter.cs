/*
 * Decides through TokenMonitorHistoryPolicy whether each usage sample is written, held or dropped,
 * and persists written samples together with their hourly rollup contributions. The last written
 * and last ok samples are read from the store once, on first use, and after that are updated only
 * by this writer's own inserts. At most one held sample is kept. FlushPendingAsync re-checks it
 * later, and force turns a Hold into a Write. PruneAsync deletes samples and hourly rows older
 * than their two retention windows.
 */
using Microsoft.Extensions.Logging;
using CalsaBex.Application.Contracts.Configuration;
using CalsaBex.Orleans;

namespace CalsaBex.Application.Services;

public sealed class TokenMonitorHistoryWriter
{
    private readonly TokenMonitorHistoryStore _store;
    private readonly TokenMonitorHistoryOptions _options;
    /// <summary>
    /// Once true the store is never read again, so rows inserted by other code are not seen by
    /// later decisions.
    /// </summary>
    private bool _loaded;
    private TokenMonitorHistorySampleRecord? _lastWritten;
    private TokenMonitorHistorySampleRecord? _lastOk;
    /// <summary>
    /// A later Hold replaces this, so only the newest held candidate can still be written.
    /// </summary>
    private TokenMonitorHistorySampleRecord? _pending;

    public TokenMonitorHistoryWriter(TokenMonitorHistoryStore store, TokenMonitorHistoryOptions options)
    {
        _store = store ?? throw new ArgumentNullException(nameof(store));
        _options = options ?? throw new ArgumentNullException(nameof(options));
    }

    public bool HasPending => _pending is not null;

    public async Task RecordAsync(TokenMonitorHistorySampleRecord candidate, DateTimeOffset now, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(candidate);
        await EnsureLoadedAsync(cancellationToken);
        // The candidate is compared with the last written sample, not with the held one.
        var decision = TokenMonitorHistoryPolicy.Decide(_lastWritten, candidate, now, _options);
        if (decision == TokenMonitorHistoryDecision.Write)
        {
            _pending = null;
            await WriteAsync(candidate, cancellationToken);
        }
        else if (decision == TokenMonitorHistoryDecision.Hold)
            _pending = candidate;
        else
            _pending = null;
    }

    public async Task FlushPendingAsync(DateTimeOffset now, bool force = false, CancellationToken cancellationToken = default)
    {
        // Copied to a local so the same instance is decided on and written even though the field
        // is cleared before the write.
        var pending = _pending;
        if (pending is null) return;
        await EnsureLoadedAsync(cancellationToken);
        var decision = TokenMonitorHistoryPolicy.Decide(_lastWritten, pending, now, _options);
        // Force only promotes Hold, so a sample the policy skips is still dropped, and a Hold
        // without force leaves it pending.
        if (force && decision == TokenMonitorHistoryDecision.Hold) decision = TokenMonitorHistoryDecision.Write;
        if (decision == TokenMonitorHistoryDecision.Write)
        {
            _pending = null;
            await WriteAsync(pending, cancellationToken);
        }
        else if (decision == TokenMonitorHistoryDecision.Skip)
            _pending = null;
    }

    public async Task<(int Samples, int Hourly)> PruneAsync(DateTimeOffset now, CancellationToken cancellationToken = default)
    {
        // Each store call gets a cutoff of now minus a retention span, so a 7-day Retention gives
        // now - 7 days.
        var samples = await _store.PruneSamplesAsync(now - _options.Retention, cancellationToken);
        var hourly = await _store.PruneHourlyAsync(now - _options.HourlyRetention, cancellationToken);
        return (samples, hourly);
    }

    private async Task WriteAsync(TokenMonitorHistorySampleRecord candidate, CancellationToken cancellationToken)
    {
        var contributions = Array.Empty<TokenMonitorHourlyContribution>();
        if (candidate.Status == Contracts.Dto.TokenMonitorUsageStatus.ok)
        {
            // The local offset is taken at the sample's own instant, so daylight saving is applied
            // per sample: UTC+02:00 gives 120.
            var offset = (int)TimeZoneInfo.Local.GetUtcOffset(candidate.ObservedAtUtc).TotalMinutes;
            // Contributions come from this sample and the previous ok one, which may be null
            // before any ok sample exists.
            contributions = TokenMonitorHourlyRollup.Contribute(_lastOk, candidate, _options, offset).ToArray();
        }

        await _store.InsertSampleAsync(candidate, contributions, cancellationToken);
        // Updated only after the insert returns, so a failed insert leaves both references
        // unchanged.
        _lastWritten = candidate;
        if (candidate.Status == Contracts.Dto.TokenMonitorUsageStatus.ok) _lastOk = candidate;
    }

    private async Task EnsureLoadedAsync(CancellationToken cancellationToken)
    {
        if (_loaded) return;
        var lastWritten = await _store.GetLatestSampleAsync(cancellationToken);
        var lastOk = await _store.GetLatestOkSampleAsync(cancellationToken);
        _lastWritten = lastWritten;
        _lastOk = lastOk;
        _loaded = true;
    }
}
