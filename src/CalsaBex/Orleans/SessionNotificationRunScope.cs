/*
 * Publishes a session's notification changes through the channel on a timer while a run is in
 * flight. Start launches one background loop, and StopAsync cancels the shared token, waits for
 * that loop, then may publish once more. A failed tick is logged and the loop continues.
 */
using Microsoft.Extensions.Logging;
using CalsaBex.Models;

namespace CalsaBex.Orleans;

/// <summary>
/// Publishes a session's notifications on a fixed interval while one run is in flight. Start begins
/// the ticks; StopAsync ends them and can publish one last read so the final state reaches clients.
/// </summary>
internal sealed class SessionNotificationRunScope(
    SessionNotificationChannel channel,
    IReadOnlyList<ISessionNotificationSource> sources,
    TimeSpan interval,
    SessionId sessionId,
    ILogger logger) : IDisposable
{
    private readonly CancellationTokenSource _stopSource = new();
    private Task? _ticks;

    internal void Start()
    {
        // The ??= means a repeated Start reuses the first loop instead of starting another.
        _ticks ??= TickAsync(_stopSource.Token);
    }

    internal async Task StopAsync(bool publishFinalRead)
    {
        if (!_stopSource.IsCancellationRequested)
        {
            _stopSource.Cancel();
        }

        if (_ticks is not null)
        {
            // Waiting for the loop first keeps a tick from overlapping the final publish.
            await _ticks;
        }

        if (publishFinalRead)
        {
            // CancellationToken.None is passed because _stopSource is already cancelled here and
            // would cancel this read.
            await channel.PublishChangesAsync(sources, CancellationToken.None);
        }
    }

    public void Dispose()
    {
        if (!_stopSource.IsCancellationRequested)
        {
            _stopSource.Cancel();
        }

        _stopSource.Dispose();
    }

    private async Task TickAsync(CancellationToken cancellationToken)
    {
        using var timer = new PeriodicTimer(interval);
        try
        {
            while (await timer.WaitForNextTickAsync(cancellationToken))
            {
                try
                {
                    await channel.PublishChangesAsync(sources, cancellationToken);
                }
                catch (Exception ex) when (ex is not OperationCanceledException)
                {
                    logger.LogWarning(ex, "Notification tick failed for session {SessionId}", sessionId.Value);
                }
            }
        }
        catch (OperationCanceledException)
        {
            // Stopped.
        }
    }
}
