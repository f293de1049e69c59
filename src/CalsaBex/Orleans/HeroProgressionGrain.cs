/*
 * Buffers experience grants from execution reports for a set of heroes in persistent grain state
 * and pushes them in batches to a persistence service. Each report goes through
 * EnsureInitializedAsync first, which runs a one-time backfill before anything is recorded. The
 * report is then deduplicated by execution message id, converted to an effective grant by
 * HeroProgressionCalculator, appended to that hero's pending delta and written to state.
 * FlushAsync runs on a timer, at a pending-event threshold, on request and on deactivation. It
 * subtracts only what its snapshot carried, so anything added after the snapshot stays pending.
 */
using Microsoft.Extensions.Logging;
using Orleans;
using Orleans.Runtime;
using CalsaBex.DomainServices;
using CalsaBex.Orleans.State;

namespace CalsaBex.Orleans;

internal sealed class HeroProgressionGrain : Grain, IHeroProgressionGrain
{
    /// <summary>
    /// Period of the flush timer; the first tick is due immediately after activation.
    /// </summary>
    private static readonly TimeSpan FlushInterval = TimeSpan.FromSeconds(30);
    /// <summary>
    /// Ids older than this are dropped, after which a repeat of the same execution id would be
    /// counted again.
    /// </summary>
    private static readonly TimeSpan ProcessedExecutionRetention = TimeSpan.FromDays(30);

    private readonly ILogger<HeroProgressionGrain> _logger;
    private readonly IHeroProgressionPersistenceService _persistenceService;
    private readonly IPersistentState<HeroProgressionState> _state;
    private IGrainTimer? _timer;
    /// <summary>
    /// Memoized backfill, so repeated callers share one run instead of each starting
    /// InitializeCoreAsync.
    /// </summary>
    private Task? _initializationTask;
    /// <summary>
    /// Stops a second FlushAsync from starting while one is awaiting the persistence service;
    /// cleared in its finally block.
    /// </summary>
    private bool _isFlushInProgress;
    /// <summary>
    /// Number of recorded reports since the last successful flush that triggers a flush from
    /// ReportExecutionCoreAsync.
    /// </summary>
    private const int FlushThreshold = 50;
    /// <summary>
    /// Hard cap on the dedupe dictionary; entries beyond it are evicted oldest-timestamp first.
    /// </summary>
    private const int MaxProcessedExecutionIds = 20000;

    public HeroProgressionGrain(
        ILogger<HeroProgressionGrain> logger,
        IHeroProgressionPersistenceService persistenceService,
        [PersistentState("hero-progression", "Default")] IPersistentState<HeroProgressionState> state)
    {
        _logger = logger;
        _persistenceService = persistenceService;
        _state = state;
    }

    public override async Task OnActivateAsync(CancellationToken cancellationToken)
    {
        _timer = this.RegisterGrainTimer(OnFlushTimerAsync, TimeSpan.Zero, FlushInterval);
        await base.OnActivateAsync(cancellationToken);
    }

    public override async Task OnDeactivateAsync(DeactivationReason reason, CancellationToken cancellationToken)
    {
        // The timer is disposed before the final flush so no tick can start during deactivation. A
        // failed flush is only logged, letting deactivation finish; every report was already
        // written to state, so it is still pending at the next activation.
        _timer?.Dispose();

        try
        {
            await FlushAsync();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Final hero progression flush failed during grain deactivation");
        }

        await base.OnDeactivateAsync(reason, cancellationToken);
    }

    public Task EnsureInitializedAsync()
    {
        // Hero-keyed dictionaries ignore case, while ProcessedExecutionIds compares ids with the
        // default case-sensitive comparer.
        if (_state.State == null)
        {
            _state.State = new HeroProgressionState
            {
                CurveAnchorXp = 0,
                IsBackfillCompleted = false,
                PendingByHeroId = new Dictionary<string, HeroProgressionPendingDelta>(StringComparer.OrdinalIgnoreCase),
                ProcessedExecutionIds = new Dictionary<string, DateTime>(),
                PendingEventCount = 0,
                ProgressionVersion = 0,
                GrantWindowStateByHeroId = new Dictionary<string, HeroProgressionGrantWindowState>(StringComparer.OrdinalIgnoreCase)
            };
        }

        // Fast path when the backfill already ran for the current calculator version; a version
        // change makes the backfill run again.
        if (_state.State.IsBackfillCompleted
            && _state.State.ProgressionVersion == HeroProgressionCalculator.ProgressionVersion)
        {
            _state.State.CurveAnchorXp = HeroProgressionCalculator.DetermineCurveAnchor(_state.State.CurveAnchorXp);
            return Task.CompletedTask;
        }

        // A failed or canceled run is forgotten so the next call retries the backfill rather than
        // returning the same failed task.
        if (_initializationTask is { IsFaulted: true } or { IsCanceled: true })
            _initializationTask = null;

        return _initializationTask ??= InitializeCoreAsync();
    }

    public Task ReportExecutionAsync(HeroProgressionEvent progressionEvent)
    {
        return ReportExecutionCoreAsync(progressionEvent, forceFlush: false);
    }

    public Task ReportExecutionAndFlushAsync(HeroProgressionEvent progressionEvent)
    {
        return ReportExecutionCoreAsync(progressionEvent, forceFlush: true);
    }

    private async Task ReportExecutionCoreAsync(HeroProgressionEvent progressionEvent, bool forceFlush)
    {
        ArgumentNullException.ThrowIfNull(progressionEvent);

        var heroId = NormalizeCorrelationField(progressionEvent.HeroId);
        var executionMessageId = NormalizeCorrelationField(progressionEvent.ExecutionMessageId);
        // Events without a hero or execution id are dropped before initialization, without being
        // deduplicated or counted.
        if (heroId == null || executionMessageId == null)
            return;

        await EnsureInitializedAsync();

        // A duplicate execution id returns without touching any delta, so replays of the same
        // message add no experience.
        if (_state.State.ProcessedExecutionIds.ContainsKey(executionMessageId))
            return;

        // This timestamp drives retention trimming; a default CompletedAtUtc is replaced by the
        // current time.
        _state.State.ProcessedExecutionIds[executionMessageId] = progressionEvent.CompletedAtUtc == default
            ? DateTime.UtcNow
            : progressionEvent.CompletedAtUtc.ToUniversalTime();

        if (!_state.State.PendingByHeroId.TryGetValue(heroId, out var pendingDelta))
        {
            pendingDelta = new HeroProgressionPendingDelta();
            _state.State.PendingByHeroId[heroId] = pendingDelta;
        }

        if (!_state.State.GrantWindowStateByHeroId.TryGetValue(heroId, out var grantWindowState))
        {
            grantWindowState = new HeroProgressionGrantWindowState();
            _state.State.GrantWindowStateByHeroId[heroId] = grantWindowState;
        }

        long effectiveGranted;
        long remainder;
        // Negative grants pass through uncapped and keep the existing raw remainder. Positive
        // grants are converted to raw units first: GrantedRawExperience 0 with GrantedExperience 5
        // gives 5 × RawExperiencePerStoredExperienceM. Negative raw input is clamped to 0, and the
        // calculator returns the stored amount plus the new remainder.
        if (progressionEvent.GrantedExperience < 0)
        {
            effectiveGranted = progressionEvent.GrantedExperience;
            remainder = pendingDelta.RawExperienceRemainder;
        }
        else
        {
            var requestedRawXp = progressionEvent.GrantedRawExperience == 0
                ? progressionEvent.GrantedExperience * HeroProgressionCalculator.RawExperiencePerStoredExperienceM
                : progressionEvent.GrantedRawExperience;
            var cappedRawXp = Math.Max(0L, requestedRawXp);
            effectiveGranted = HeroProgressionCalculator.ApplyCappedStoredExperience(
                pendingDelta.RawExperienceRemainder,
                cappedRawXp,
                progressionEvent.CompletedAtUtc,
                grantWindowState,
                out remainder);
        }

        // The pending delta accumulates across reports until a flush subtracts what it sent.
        pendingDelta.ExperienceDelta += effectiveGranted;
        pendingDelta.RawExperienceRemainder = remainder;
        pendingDelta.LastExperienceGain = effectiveGranted;
        pendingDelta.LastExperienceGainAtUtc = progressionEvent.CompletedAtUtc == default
            ? DateTime.UtcNow
            : progressionEvent.CompletedAtUtc.ToUniversalTime();
        // Each execution keeps both the effective and the requested amount. Executions are
        // appended at the end, which the Skip in FlushAsync relies on.
        pendingDelta.PendingExecutions.Add(new HeroProgressionPendingExecution
        {
            ExecutionMessageId = executionMessageId,
            CompletedAtUtc = pendingDelta.LastExperienceGainAtUtc.Value,
            BaseGrantedExperience = effectiveGranted,
            RequestedBaseExperience = progressionEvent.GrantedExperience,
            SourceType = progressionEvent.SourceType,
            SourceIdentity = NormalizeCorrelationField(progressionEvent.SourceIdentity),
            ConsumedPowerM = progressionEvent.ConsumedPowerM,
            AdventureRunId = NormalizeCorrelationField(progressionEvent.AdventureRunId),
            AdventurePluginId = NormalizeCorrelationField(progressionEvent.AdventurePluginId),
            AdventureSceneId = NormalizeCorrelationField(progressionEvent.AdventureSceneId),
            AdventureOutcomeFlavorId = NormalizeCorrelationField(progressionEvent.AdventureOutcomeFlavorId),
            AdventureResultTier = NormalizeCorrelationField(progressionEvent.AdventureResultTier),
            AdventureCompletionKey = NormalizeCorrelationField(progressionEvent.AdventureCompletionKey),
            AdventureTextArgs = NormalizeTextArgs(progressionEvent.AdventureTextArgs)
        });
        _state.State.PendingEventCount++;
        // Trimming runs before the write so the persisted dedupe set stays bounded.
        TrimProcessedExecutionIds(DateTime.UtcNow);
        // State is written before any flush. If FlushAsync then throws, the caller sees the
        // exception but the report is already recorded, so a resend with the same id is ignored.
        await _state.WriteStateAsync();

        // If a flush is already running, FlushAsync returns at once and the events wait for the
        // next trigger.
        if (forceFlush || _state.State.PendingEventCount >= FlushThreshold)
            await FlushAsync();
    }

    public async Task<long> GetCurveAnchorXpAsync()
    {
        await EnsureInitializedAsync();
        return HeroProgressionCalculator.DetermineCurveAnchor(_state.State.CurveAnchorXp);
    }

    public async Task FlushAsync()
    {
        // Reentrant calls and an empty pending set return without touching state.
        if (_isFlushInProgress
            || _state.State.PendingByHeroId.Count == 0)
        {
            return;
        }

        _isFlushInProgress = true;
        // Heroes that hold only a raw remainder and no executions are left out of the snapshot.
        var snapshot = _state.State.PendingByHeroId
            .Where(pair => pair.Value.PendingExecutions.Count > 0)
            .ToDictionary(pair => pair.Key, pair => pair.Value.Clone(), StringComparer.OrdinalIgnoreCase);

        try
        {
            if (snapshot.Count > 0)
                await _persistenceService.FlushAsync(_state.State.CurveAnchorXp, snapshot);

            foreach (var (heroId, flushed) in snapshot)
            {
                if (!_state.State.PendingByHeroId.TryGetValue(heroId, out var current))
                    continue;

                // The snapshot's amounts are subtracted rather than cleared. Example: the live
                // delta is 120 with 3 executions and the snapshot sent 100 with 2. Afterwards 20
                // and the newest execution remain.
                current.ExperienceDelta -= flushed.ExperienceDelta;
                if (flushed.PendingExecutions.Count > 0)
                    current.PendingExecutions = current.PendingExecutions.Skip(flushed.PendingExecutions.Count).ToList();

                // An entry with a nonzero raw remainder is kept so partial progress carries into
                // the hero's next grant.
                if (current.PendingExecutions.Count == 0 && current.RawExperienceRemainder == 0)
                    _state.State.PendingByHeroId.Remove(heroId);
            }

            _state.State.PendingEventCount = 0;
            _state.State.LastSuccessfulFlushAtUtc = DateTime.UtcNow;
            await _state.WriteStateAsync();
        }
        catch (Exception ex)
        {
            // On failure the live entries and the count are untouched, so the next trigger resends
            // them; the exception still reaches the caller.
            _logger.LogError(ex, "Hero progression flush failed; pending deltas will be retried");
            throw;
        }
        finally
        {
            _isFlushInProgress = false;
        }
    }

    /// <summary>
    /// Fetches backfill amounts, anchors the curve from 0 and applies them before marking
    /// completion. The state write comes last, so a failure at any earlier step leaves
    /// IsBackfillCompleted false and the next EnsureInitializedAsync retries the whole backfill.
    /// </summary>
    private async Task InitializeCoreAsync()
    {
        var backfillExperienceByHeroId = await _persistenceService.GetBackfillExperienceByHeroIdAsync();
        var curveAnchorXp = HeroProgressionCalculator.DetermineCurveAnchor(0);
        await _persistenceService.ApplyBackfillAsync(curveAnchorXp, backfillExperienceByHeroId);

        _state.State.CurveAnchorXp = curveAnchorXp;
        _state.State.IsBackfillCompleted = true;
        _state.State.ProgressionVersion = HeroProgressionCalculator.ProgressionVersion;
        _state.State.LastBackfillAtUtc = DateTime.UtcNow;
        await _state.WriteStateAsync();

        _logger.LogInformation(
            "Hero progression initialized with curve anchor {CurveAnchorXp}, version {ProgressionVersion}, and {HeroCount} backfilled heroes",
            curveAnchorXp,
            _state.State.ProgressionVersion,
            backfillExperienceByHeroId.Count);
    }

    private Task OnFlushTimerAsync(CancellationToken cancellationToken)
    {
        // The cancellation token is not passed on; the timer only delegates to the normal flush.
        return FlushAsync();
    }

    /// <summary>
    /// Two passes: the first removes ids older than the retention cutoff. The second, when more
    /// than MaxProcessedExecutionIds remain, removes the oldest surplus; 20,005 left means the 5
    /// oldest go.
    /// </summary>
    private void TrimProcessedExecutionIds(DateTime nowUtc)
    {
        var cutoff = nowUtc - ProcessedExecutionRetention;
        foreach (var expiredKey in _state.State.ProcessedExecutionIds
                     .Where(pair => pair.Value < cutoff)
                     .Select(pair => pair.Key)
                     .ToList())
        {
            _state.State.ProcessedExecutionIds.Remove(expiredKey);
        }

        if (_state.State.ProcessedExecutionIds.Count <= MaxProcessedExecutionIds)
            return;

        foreach (var key in _state.State.ProcessedExecutionIds
                     .OrderBy(pair => pair.Value)
                     .Take(_state.State.ProcessedExecutionIds.Count - MaxProcessedExecutionIds)
                     .Select(pair => pair.Key)
                     .ToList())
        {
            _state.State.ProcessedExecutionIds.Remove(key);
        }
    }

    private static string? NormalizeCorrelationField(string? value)
    {
        // Blank or whitespace values become null so optional fields are stored uniformly; other
        // values are trimmed.
        return string.IsNullOrWhiteSpace(value) ? null : value.Trim();
    }

    private static Dictionary<string, string>? NormalizeTextArgs(Dictionary<string, string>? value)
    {
        if (value == null || value.Count == 0)
            return null;

        // Pairs with a blank key or value are discarded; survivors are trimmed and keyed
        // case-insensitively.
        var normalized = value
            .Where(entry => !string.IsNullOrWhiteSpace(entry.Key) && !string.IsNullOrWhiteSpace(entry.Value))
            .ToDictionary(entry => entry.Key.Trim(), entry => entry.Value.Trim(), StringComparer.OrdinalIgnoreCase);

        // Null is returned instead of an empty dictionary when nothing survives filtering.
        return normalized.Count > 0 ? normalized : null;
    }

}
