/*
 * Buffers hero rewards in a grain and forwards them one at a time to the progression grain got
 * from the grain factory. ApplyRewardAsync normalizes a request and queues a HeroProgressionEvent
 * unless its probe id is already pending. It then runs a flush that also asks the progression
 * grain to flush. A two-second timer, FlushAsync and deactivation run plain flushes. All these
 * paths share the queue, the pending-id set, the counter and an interlocked flag that lets one
 * flush drain at a time while the others return at once.
 */
using Microsoft.Extensions.Logging;
using Orleans;
using Orleans.Concurrency;
using Orleans.Runtime;
using CalsaBex.DomainServices;
using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Threading.Tasks;

namespace CalsaBex.Orleans;

/// <summary>
/// Reentrant lets calls and timer ticks interleave at each await, which is why state lives in
/// concurrent collections and Interlocked fields rather than plain ones.
/// </summary>
[SuppressMessage("Usage", "MA0004:Use Task.ConfigureAwait", Justification = "Not a library")]
[Reentrant]
internal sealed class HeroGameGrain(ILogger<HeroGameGrain> logger, IGrainFactory grainFactory) : Grain, IHeroGameGrain
{
    private static readonly TimeSpan FlushInterval = TimeSpan.FromSeconds(2);
    private const int FlushThreshold = 8;
    private readonly ConcurrentQueue<HeroProgressionEvent> _pendingEvents = new();
    /// <summary>
    /// Only key presence matters here; the byte value is always 0.
    /// </summary>
    private readonly ConcurrentDictionary<string, byte> _pendingExecutionIds = new(StringComparer.OrdinalIgnoreCase);
    private IGrainTimer? _timer;
    /// <summary>
    /// Rises on enqueue and falls only after each forwarding attempt, so events taken out of the
    /// queue and not yet sent still count.
    /// </summary>
    private int _pendingEventCount;
    /// <summary>
    /// 0 or 1; set with CompareExchange as a non-waiting lock around draining.
    /// </summary>
    private int _isFlushInProgress;

    public override async Task OnActivateAsync(CancellationToken cancellationToken)
    {
        try
        {
            // First tick comes one interval after activation, then every interval.
            _timer = this.RegisterGrainTimer(OnFlushTimerAsync, FlushInterval, FlushInterval);
        }
        catch (InvalidOperationException ex) when (IsMissingGrainRuntime(ex))
        {
            logger.LogDebug(ex, "Skipping HeroGameGrain timer registration because the grain runtime is unavailable");
        }

        await base.OnActivateAsync(cancellationToken);
    }

    public override async Task OnDeactivateAsync(DeactivationReason reason, CancellationToken cancellationToken)
    {
        // Stops ticks before the final flush; if a flush is already running, the call below
        // returns at once and leaves its events to it.
        _timer?.Dispose();

        try
        {
            await FlushInternalAsync(cancellationToken: cancellationToken);
        }
        catch (Exception ex)
        {
            logger.LogDebug(ex, "Final hero game flush failed during grain deactivation; pending rewards were dropped");
        }

        await base.OnDeactivateAsync(reason, cancellationToken);
    }

    public async Task<HeroGameRewardResult> ApplyRewardAsync(HeroGameRewardRequest request)
    {
        ArgumentNullException.ThrowIfNull(request);

        var normalizedProbeId = NormalizeRequired(request.ProbeId);
        var normalizedHeroId = NormalizeRequired(request.HeroId);
        // An unset time becomes now; ToUniversalTime treats an Unspecified kind as local time.
        var occurredAtUtc = request.OccurredAtUtc == default
            ? DateTime.UtcNow
            : request.OccurredAtUtc.ToUniversalTime();

        // Negative power is clamped, so -5 becomes 0 and the request returns a zero result without
        // queuing anything.
        var consumedPowerM = Math.Max(0L, request.ConsumedPowerM);
        if (normalizedProbeId is null || normalizedHeroId is null || consumedPowerM == 0)
        {
            return new HeroGameRewardResult
            {
                ProbeId = normalizedProbeId ?? string.Empty,
                HeroId = normalizedHeroId ?? string.Empty,
                StoredExperienceM = 0,
                OccurredAtUtc = occurredAtUtc
            };
        }

        var progressionEvent = new HeroProgressionEvent
        {
            HeroId = normalizedHeroId,
            ExecutionMessageId = normalizedProbeId,
            CompletedAtUtc = occurredAtUtc,
            GrantedExperience = consumedPowerM,
            GrantedRawExperience = consumedPowerM * HeroProgressionCalculator.RawExperiencePerStoredExperienceM,
            SourceType = HeroProgressionSourceType.QuavazoGameDriver,
            SourceIdentity = normalizedProbeId,
            ConsumedPowerM = consumedPowerM
        };

        // Fails while the same trimmed probe id, in any letter case, is still pending; once
        // forwarded its id is released and the probe is accepted again.
        if (_pendingExecutionIds.TryAdd(normalizedProbeId, 0))
        {
            _pendingEvents.Enqueue(progressionEvent);
            Interlocked.Increment(ref _pendingEventCount);
        }
        else
        {
            logger.LogDebug(
                "Skipping duplicate pending QuavaZo reward for hero {HeroId}: probe {ProbeId}",
                normalizedHeroId,
                normalizedProbeId);
        }

        // If another flush holds the flag this returns at once, so the new event waits for that
        // flush's threshold check, the timer or a later call.
        await FlushInternalAsync(forceSharedFlush: true);

        return new HeroGameRewardResult
        {
            ProbeId = normalizedProbeId,
            HeroId = normalizedHeroId,
            StoredExperienceM = consumedPowerM,
            OccurredAtUtc = occurredAtUtc
        };
    }

    public Task FlushAsync()
    {
        return FlushInternalAsync();
    }

    private async Task FlushInternalAsync(bool forceSharedFlush = false, CancellationToken cancellationToken = default)
    {
        // Callers that lose the race do not wait for the running flush to finish.
        if (Interlocked.CompareExchange(ref _isFlushInProgress, 1, 0) != 0)
        {
            return;
        }

        List<HeroProgressionEvent>? drainedEvents = null;

        try
        {
            if (Volatile.Read(ref _pendingEventCount) == 0)
            {
                return;
            }

            drainedEvents = [];
            while (_pendingEvents.TryDequeue(out var queuedEvent))
            {
                drainedEvents.Add(queuedEvent);
            }

            if (drainedEvents.Count == 0)
            {
                return;
            }

            var progressionGrain = grainFactory.GetHeroProgressionGrain();
            var forwardedCount = 0;

            foreach (var progressionEvent in drainedEvents)
            {
                // Cancelling partway puts the undrained events back in the queue with their
                // counts and ids still reserved, so a later flush forwards them.
                if (cancellationToken.IsCancellationRequested)
                {
                    foreach (var remainingEvent in drainedEvents.GetRange(forwardedCount, drainedEvents.Count - forwardedCount))
                    {
                        _pendingEvents.Enqueue(remainingEvent);
                    }
                }

                cancellationToken.ThrowIfCancellationRequested();
                // Counted before sending so a later cancellation re-enqueues from the unsent
                // event: with 5 drained and cancellation seen at the third, GetRange(2, 3) puts
                // back the third to fifth.
                forwardedCount++;

                try
                {
                    await progressionGrain.ReportExecutionAsync(progressionEvent);
                    logger.LogDebug(
                        "Forwarded QuavaZo reward for hero {HeroId}: probe {ProbeId}, {ConsumedPowerM}M -> {StoredExperienceM}M",
                        progressionEvent.HeroId,
                        progressionEvent.ExecutionMessageId,
                        progressionEvent.ConsumedPowerM ?? progressionEvent.GrantedExperience,
                        progressionEvent.GrantedExperience);
                }
                catch (Exception ex)
                {
                    // A failed send is not retried; the event is lost after this log.
                    logger.LogWarning(
                        ex,
                        "Dropping queued QuavaZo reward for hero {HeroId}: probe {ProbeId}",
                        progressionEvent.HeroId,
                        progressionEvent.ExecutionMessageId);
                }
                finally
                {
                    // Runs on success and failure alike, so a dropped event frees its probe id and
                    // its count.
                    _pendingExecutionIds.TryRemove(progressionEvent.ExecutionMessageId, out _);
                    Interlocked.Decrement(ref _pendingEventCount);
                }
            }

            if (forceSharedFlush)
            {
                // Only the reward path sets this; timer, deactivation and FlushAsync flushes leave
                // the progression grain's own buffering alone.
                await progressionGrain.FlushAsync();
            }
        }
        finally
        {
            // Cleared even when cancellation throws, which also skips the threshold check below.
            Interlocked.Exchange(ref _isFlushInProgress, 0);
        }

        // Catches events queued during this flush whose own flush calls returned early; 8 or more
        // start another pass, fewer wait.
        if (Volatile.Read(ref _pendingEventCount) >= FlushThreshold)
        {
            await FlushInternalAsync(forceSharedFlush, cancellationToken);
        }
    }

    private Task OnFlushTimerAsync(CancellationToken cancellationToken)
    {
        return FlushInternalAsync(cancellationToken: cancellationToken);
    }

    private static string? NormalizeRequired(string? value)
    {
        // "  p1 " becomes "p1"; null, empty or blank input becomes null.
        return string.IsNullOrWhiteSpace(value) ? null : value.Trim();
    }

    private static bool IsMissingGrainRuntime(InvalidOperationException ex)
    {
        return ex.Message.Contains("outside of the Orleans creation process", StringComparison.OrdinalIgnoreCase)
               || ex.Message.Contains("no runtime was specified", StringComparison.OrdinalIgnoreCase);
    }
}
