namespace CalsaBex.Orleans;

/// <summary>
/// Collapses bursts of events into a single callback that fires once the quiet
/// window has elapsed. A full-refresh request made during the burst is kept
/// until it is delivered.
/// </summary>
internal sealed class DebounceGate : IDisposable
{
    private readonly TimeSpan _window;
    private readonly Action<bool> _callback;
    private CancellationTokenSource? _cancellation;
    private bool _fullRefresh;
    private readonly object _sync = new();

    public DebounceGate(TimeSpan window, Action<bool> callback)
    {
        _window = window;
        _callback = callback;
    }

    public void Schedule(bool fullRefresh)
    {
        CancellationToken token;

        lock (_sync)
        {
            // OR-accumulates, so one full-refresh request anywhere in a burst makes the final
            // callback a full refresh.
            _fullRefresh |= fullRefresh;
            // Cancelling the previous source restarts the quiet window; only the newest task may
            // deliver.
            _cancellation?.Cancel();
            _cancellation?.Dispose();
            _cancellation = new CancellationTokenSource();
            token = _cancellation.Token;
        }

        // Fire-and-forget: exceptions thrown by the callback are not observed by the caller.
        _ = RunAsync(token);
    }

    private async Task RunAsync(CancellationToken token)
    {
        try
        {
            await Task.Delay(_window, token);

            bool fullRefresh;
            lock (_sync)
            {
                // Rechecked under the lock because Schedule may cancel after the delay finishes
                // but before this point; without it two callbacks could fire for one burst.
                if (token.IsCancellationRequested)
                {
                    return;
                }

                fullRefresh = _fullRefresh;
                // Reset before the callback so events arriving during the callback start a fresh
                // partial-refresh wave.
                _fullRefresh = false;
            }

            _callback(fullRefresh);
        }
        catch (OperationCanceledException) when (token.IsCancellationRequested)
        {
            // A newer event superseded this wave; the next task will deliver it.
        }
    }

    /// <summary>
    /// Cancels any pending callback; Schedule after Dispose still starts a new wave.
    /// </summary>
    public void Dispose()
    {
        lock (_sync)
        {
            _cancellation?.Cancel();
            _cancellation?.Dispose();
            _cancellation = null;
        }
    }
}
