/*
 * Keeps an index of each session's earliest due scheduled message in memory, mirrored into grain
 * persistent state. Sessions register due times and the index keeps the earlier of the old and new
 * times. A timer fires at activation and then every TickInterval. On each tick, the sessions that
 * are due are asked through the gateway to release their messages, with at most
 * MaxParallelReleases calls running at once. Each session answers with its next due time, which
 * replaces its entry, or with null, which removes it. Writes are serialized by a semaphore, and a
 * failed write is retried at the end of a later tick.
 */
using Microsoft.Extensions.Logging;
using Orleans;
using Orleans.Runtime;

namespace CalsaBex.Orleans.Grains;

public sealed class ScheduledMessageDispatcherOptions
{
    public TimeSpan TickInterval { get; set; } = TimeSpan.FromSeconds(15);
    /// <summary>
    /// Values below 1 are raised to 1 when a tick builds its gate.
    /// </summary>
    public int MaxParallelReleases { get; set; } = 4;
}

/// <summary>
/// The alias and Id(0) define the stored shape, so renaming the type keeps it readable.
/// </summary>
[GenerateSerializer]
[Alias("CalsaBex.Orleans.Grains.ScheduledMessageDispatcherState")]
public sealed class ScheduledMessageDispatcherState
{
    /// <summary>session id -> earliest known due time (UTC).</summary>
    [Id(0)] public Dictionary<string, DateTime> EarliestDueBySessionId { get; set; } = new();
}

/// <summary>
/// Orleans-backed gateway into <see cref="ISessionGrain"/> for the scheduled message dispatcher.
/// </summary>
public sealed class GrainScheduledMessageSessionGateway(IGrainFactory grainFactory) : IScheduledMessageSessionGateway
{
    public Task<DateTime?> ReleaseDueAsync(string sessionId)
    {
        // Returns the session's next due time, or null when nothing is left; ReleaseAsync relies
        // on this.
        return grainFactory.GetGrain<ISessionGrain>(sessionId).ReleaseDueScheduledMessagesAsync();
    }
}

/// <summary>
/// Singleton grain that aggregates the earliest pending scheduled message of every session and, on a
/// background timer, asks each session grain to release the messages that are due.
/// </summary>
public sealed class ScheduledMessageDispatcherGrain(
    IScheduledMessageSessionGateway sessions,
    TimeProvider timeProvider,
    ScheduledMessageDispatcherOptions options,
    ILogger<ScheduledMessageDispatcherGrain> logger,
    [PersistentState("scheduled-message-dispatcher", "Default")] IPersistentState<ScheduledMessageDispatcherState> state)
    : Grain, IScheduledMessageDispatcherGrain
{
    /// <summary>
    /// The working index; state.State is only replaced in PersistAsync.
    /// </summary>
    private readonly Dictionary<string, DateTime> _earliestDueBySessionId = new();
    /// <summary>
    /// Parallel releases may each persist, so this keeps writes to state from overlapping.
    /// </summary>
    private readonly SemaphoreSlim _persistGate = new(1, 1);
    private IGrainTimer? _timer;
    /// <summary>
    /// Set by a failed write and cleared by the next successful one.
    /// </summary>
    private bool _persistPending;

    public override async Task OnActivateAsync(CancellationToken cancellationToken)
    {
        // Rebuilds the in-memory index from the stored copy at every activation.
        _earliestDueBySessionId.Clear();
        foreach (var (sessionId, dueAtUtc) in state.State.EarliestDueBySessionId)
        {
            _earliestDueBySessionId[sessionId] = dueAtUtc;
        }

        // Zero due time evaluates right after activation. KeepAlive keeps the grain active so the
        // timer keeps ticking without callers.
        _timer ??= this.RegisterGrainTimer(
            OnTickAsync,
            new GrainTimerCreationOptions(TimeSpan.Zero, options.TickInterval) {KeepAlive = true});
        await base.OnActivateAsync(cancellationToken);
    }

    public override async Task OnDeactivateAsync(DeactivationReason reason, CancellationToken cancellationToken)
    {
        // Nulling the field lets the next activation register a new timer.
        _timer?.Dispose();
        _timer = null;
        await base.OnDeactivateAsync(reason, cancellationToken);
    }

    public Task EnsureStartedAsync()
    {
        // Activation already restored the index and registered the timer; the call still serves as an
        // explicit generic-host wakeup.
        return Task.CompletedTask;
    }

    public async Task RegisterAsync(string sessionId, DateTime dueAtUtc)
    {
        // Keeps the earlier time: an existing 10:00 with a new 10:05 stays 10:00, and a new 09:55
        // replaces it.
        _earliestDueBySessionId[sessionId] = _earliestDueBySessionId.TryGetValue(sessionId, out var existing) && existing < dueAtUtc
            ? existing
            : dueAtUtc;

        // Persists on every call, even when the entry did not change.
        await PersistAsync();
    }

    public async Task UnregisterAsync(string sessionId)
    {
        // Writes only when an entry was actually removed.
        if (_earliestDueBySessionId.Remove(sessionId))
        {
            await PersistAsync();
        }
    }

    public Task<DateTime?> GetEarliestDueAsync(string sessionId)
    {
        return Task.FromResult(_earliestDueBySessionId.TryGetValue(sessionId, out var value) ? value : (DateTime?)null);
    }

    private async Task OnTickAsync(CancellationToken cancellationToken)
    {
        try
        {
            await EvaluateDueAsync();
        }
        catch (Exception exception)
        {
            // Errors are logged instead of thrown so later ticks keep running.
            logger.LogError(exception, "Scheduled message dispatch tick failed.");
        }
    }

    internal async Task EvaluateDueAsync()
    {
        var nowUtc = timeProvider.GetUtcNow().UtcDateTime;
        // The due list is fixed before releasing, so registrations made during the releases are
        // left for a later tick.
        var due = _earliestDueBySessionId
            .Where(entry => entry.Value <= nowUtc)
            .OrderBy(entry => entry.Value)
            .Select(entry => (SessionId: entry.Key, DueAtUtc: entry.Value))
            .ToList();

        if (due.Count > 0)
        {
            // A new gate on each tick caps concurrency, e.g. 10 due sessions with the default 4
            // run at most 4 releases at once.
            var gate = new SemaphoreSlim(Math.Max(1, options.MaxParallelReleases));
            try
            {
                await Task.WhenAll(due.Select(async item =>
                {
                    await gate.WaitAsync();
                    try
                    {
                        await ReleaseAsync(item.SessionId, item.DueAtUtc);
                    }
                    finally
                    {
                        gate.Release();
                    }
                }));
            }
            finally
            {
                gate.Dispose();
            }
        }

        // Retries an earlier failed write even when nothing was due on this tick.
        if (_persistPending)
        {
            await PersistAsync();
        }
    }

    private async Task ReleaseAsync(string sessionId, DateTime triggeredDueAtUtc)
    {
        try
        {
            var nextDueAtUtc = await sessions.ReleaseDueAsync(sessionId);
            // Only update when no fresh registration replaced the index entry in the meantime.
            if (_earliestDueBySessionId.TryGetValue(sessionId, out var current) && current == triggeredDueAtUtc)
            {
                // Example: the release was triggered for 10:00, and meanwhile a registration
                // lowered the entry to 09:58. The entry no longer matches, so the result is
                // ignored and 09:58 stays.
                if (nextDueAtUtc.HasValue)
                {
                    _earliestDueBySessionId[sessionId] = nextDueAtUtc.Value;
                }
                else
                {
                    _earliestDueBySessionId.Remove(sessionId);
                }

                await PersistAsync();
            }
        }
        catch (Exception exception)
        {
            // The entry is unchanged, so the session is still due and is released on the next
            // tick.
            logger.LogWarning(exception, "Releasing scheduled messages of session {SessionId} failed; it is retried on the next tick.", sessionId);
        }
    }

    private async Task PersistAsync()
    {
        await _persistGate.WaitAsync();
        try
        {
            // Writes a copy, so later index changes don't change the state being saved.
            state.State = new ScheduledMessageDispatcherState
            {
                EarliestDueBySessionId = new Dictionary<string, DateTime>(_earliestDueBySessionId)
            };
            await state.WriteStateAsync();
            _persistPending = false;
        }
        catch (Exception exception)
        {
            // Saving is retried on the next tick.
            _persistPending = true;
            logger.LogWarning(exception, "Scheduled message dispatcher index could not be saved; it is retried on the next tick.");
        }
        finally
        {
            // Released in finally so a failed write cannot block later writes.
            _persistGate.Release();
        }
    }
}
