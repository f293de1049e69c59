/*
 * Runs one hero's adventure runs as a reentrant Orleans grain keyed by hero id. Start requests are
 * deduplicated by probe id and put in an in-memory queue. A single playback loop then turns the
 * head request into an active run, reveals its steps at their scheduled times, waits a short
 * reveal delay and completes the run. Persistent state holds the active run, the last completed
 * run, the processed probe ids and a completion-in-progress flag, and it is written after each
 * change so a reactivation can resume or recover. A grain timer and AdvanceRunAsync both drive
 * ProcessPendingQueueAsync, and _isPlaybackLoopRunning lets only one loop own the queue at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Orleans;
using Orleans.Concurrency;
using Orleans.Runtime;
using CalsaBex.Application;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.DomainServices;
using CalsaBex.Orleans.State;
using CalsaBex.SignalR;

namespace CalsaBex.Orleans
{
    /// <summary>
    /// Reentrant lets other calls run while one call is suspended at an await, such as the
    /// multi-second delays in playback. Shared fields are therefore guarded by the flags below
    /// rather than by one-call-at-a-time scheduling.
    /// </summary>
    [Reentrant]
    internal sealed class HeroGamePlayGrain : Grain, IHeroGamePlayGrain
    {
        /// <summary>
        /// The timer calls ProcessPendingQueueAsync every 5 seconds, which restarts playback for
        /// any active run or queued request that no loop is currently handling.
        /// </summary>
        private static readonly TimeSpan TickInterval = TimeSpan.FromSeconds(5);
        /// <summary>
        /// Gap between the last step reveal and completion; it is stored as
        /// CompletionAvailableAtUtc and copied to the run's ResultRevealAtUtc.
        /// </summary>
        private static readonly TimeSpan CompletionRevealDelay = TimeSpan.FromSeconds(2);
        /// <summary>
        /// Pause after one run completes before the next queued run starts; it is used only when
        /// requests remain.
        /// </summary>
        private static readonly TimeSpan NextRunIntermissionDelay = TimeSpan.FromSeconds(5);

        private readonly ILogger<HeroGamePlayGrain> _logger;
        private readonly IGrainFactory _grainFactory;
        private readonly IMessageService _messageService;
        private readonly AdventurePluginExecutionEngine _executionEngine;
        private readonly IServiceProvider _serviceProvider;
        private readonly IPersistentState<HeroGamePlayState> _state;
        /// <summary>
        /// Start requests waiting to run, with index 0 always the next one. The list is a field of
        /// the grain, not of HeroGamePlayState, and it is emptied on deactivation.
        /// </summary>
        private readonly List<HeroGamePlayQueuedRequest> _pendingRequests;
        /// <summary>
        /// Stays null when timer registration was skipped in OnActivateAsync.
        /// </summary>
        private IGrainTimer? _timer;
        /// <summary>
        /// Holds 0 or 1 and is changed only through Interlocked. A value of 1 means a loop, either
        /// the immediate start in StartRunCoreAsync or ProcessPendingQueueAsync, owns the queue and
        /// the active run.
        /// </summary>
        private int _isPlaybackLoopRunning;
        /// <summary>
        /// In-memory counterpart of IsCompletionInProgress. It is true only while this activation's
        /// CompleteRunAsync is working, so EnsureInitializedAsync does not treat that live
        /// completion as stuck.
        /// </summary>
        private bool _isCompletionRunning;

        public HeroGamePlayGrain(
            ILogger<HeroGamePlayGrain> logger,
            IGrainFactory grainFactory,
            IMessageService messageService,
            AdventurePluginExecutionEngine executionEngine,
            IServiceProvider serviceProvider,
            [PersistentState("hero-game-play", "Default")] IPersistentState<HeroGamePlayState> state)
        {
            _logger = logger;
            _grainFactory = grainFactory;
            _messageService = messageService;
            _executionEngine = executionEngine;
            _serviceProvider = serviceProvider;
            _state = state;
            _pendingRequests = new List<HeroGamePlayQueuedRequest>();
        }

        public override async Task OnActivateAsync(CancellationToken cancellationToken)
        {
            await base.OnActivateAsync(cancellationToken);
            // Initialization runs before the timer is registered, so the first tick sees non-null
            // state with any stuck completion already recovered.
            await EnsureInitializedAsync();
            try
            {
                _timer = this.RegisterGrainTimer(OnTickAsync, TickInterval, TickInterval);
            }
            catch (InvalidOperationException ex) when (IsMissingGrainRuntime(ex))
            {
                // Only the two runtime-missing messages checked by IsMissingGrainRuntime are
                // swallowed; any other InvalidOperationException propagates. Without a timer, runs
                // advance only through AdvanceRunAsync or StartRunCoreAsync.
                _logger.LogWarning(
                    ex,
                    "Skipping HeroGamePlayGrain timer registration because the grain runtime is unavailable");
            }
        }

        public override async Task OnDeactivateAsync(DeactivationReason reason, CancellationToken cancellationToken)
        {
            // Disposing the timer stops the ticks. Clearing the list drops queued requests, which
            // live only in this field.
            _timer?.Dispose();
            _pendingRequests.Clear();
            await base.OnDeactivateAsync(reason, cancellationToken);
        }

        public async Task<AdventureRunSnapshotDto?> StartRunAsync(AdventureProbePayloadDto probe, DateTime acknowledgedAtUtc)
        {
            // Passes true, so the probe's power cost is consumed before the run starts.
            return await StartRunCoreAsync(probe, acknowledgedAtUtc, true);
        }

        public async Task<AdventureRunSnapshotDto?> StartSettledRunAsync(AdventureProbePayloadDto probe, DateTime occurredAtUtc)
        {
            // Same path as StartRunAsync, but passes false so no power is consumed.
            return await StartRunCoreAsync(probe, occurredAtUtc, false);
        }

        public async Task<AdventureRunSnapshotDto?> GetCurrentRunAsync()
        {
            await EnsureInitializedAsync();
            // An active run takes precedence and is returned without its outcome; the last
            // completed run is returned with its outcome; null when neither exists.
            if (_state.State.ActiveRun != null)
            {
                return ClonePublicSnapshot(_state.State.ActiveRun, false);
            }

            return _state.State.LastCompletedRun != null ? ClonePublicSnapshot(_state.State.LastCompletedRun, true) : null;
        }

        public async Task AdvanceRunAsync(DateTime nowUtc)
        {
            await EnsureInitializedAsync();
            // Runs the same loop as the timer tick; it returns at once if another loop already
            // owns the flag.
            await ProcessPendingQueueAsync();
        }

        private async Task<AdventureRunSnapshotDto?> StartRunCoreAsync(
            AdventureProbePayloadDto probe,
            DateTime occurredAtUtc,
            bool shouldConsumePower)
        {
            // Returns a snapshot only when, at the end of the call, this probe is the active run
            // or the last completed run. Otherwise it returns null, including when the request was
            // queued behind another run, was already queued, or was dropped.
            ArgumentNullException.ThrowIfNull(probe);

            await EnsureInitializedAsync();

            var heroId = NormalizeRequired(probe.HeroId);
            var probeId = NormalizeRequired(probe.ProbeId);
            // The hero id must equal the grain key after trimming, ignoring case; for example "
            // Hero1 " matches a grain keyed "hero1".
            if (heroId == null || probeId == null ||
                !string.Equals(heroId, NormalizeRequired(this.GetPrimaryKeyString()), StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }

            // A repeated start for the active probe returns the current snapshot and does not
            // queue a second request.
            if (_state.State.ActiveRun != null &&
                string.Equals(_state.State.ActiveRun.ProbeId, probeId, StringComparison.OrdinalIgnoreCase))
            {
                return ClonePublicSnapshot(_state.State.ActiveRun, false);
            }

            if (_state.State.LastCompletedRun != null &&
                string.Equals(_state.State.LastCompletedRun.ProbeId, probeId, StringComparison.OrdinalIgnoreCase))
            {
                return ClonePublicSnapshot(_state.State.LastCompletedRun, true);
            }

            // A probe that is already queued is not added again, and the caller gets null.
            if (_pendingRequests.Any(item => string.Equals(item.Probe.ProbeId, probeId, StringComparison.OrdinalIgnoreCase)))
            {
                return null;
            }

            // A processed probe that is not the last completed run belongs to an older run. The
            // set keeps it from running again, so null is returned.
            if (_state.State.ProcessedProbeIds.Contains(probeId))
            {
                return _state.State.LastCompletedRun != null &&
                       string.Equals(_state.State.LastCompletedRun.ProbeId, probeId, StringComparison.OrdinalIgnoreCase)
                    ? ClonePublicSnapshot(_state.State.LastCompletedRun, true)
                    : null;
            }

            // The probe is cloned so later changes to the caller's object do not reach the queued
            // copy. NormalizeUtc turns a default OccurredAtUtc into the current time.
            _pendingRequests.Add(new HeroGamePlayQueuedRequest
            {
                Probe = CloneProbe(probe),
                OccurredAtUtc = NormalizeUtc(occurredAtUtc),
                ShouldConsumePower = shouldConsumePower,
                EnqueuedAtUtc = DateTime.UtcNow
            });
            _state.State.UpdatedAtUtc = DateTime.UtcNow;
            await _state.WriteStateAsync();
            _logger.LogInformation(
                "Queued adventure run request for hero {HeroId}: probe {ProbeId}, pending {PendingCount}",
                heroId,
                probeId,
                _pendingRequests.Count);

            // Only one run is active at a time. A new request starts immediately only when nothing
            // is active and no playback loop is running. Otherwise it waits for ProcessPendingQueueAsync.
            if (_state.State.ActiveRun == null && Interlocked.CompareExchange(ref _isPlaybackLoopRunning, 1, 0) == 0)
            {
                try
                {
                    // Only the queue head is handled. If the head is another probe, or it is
                    // dropped, this probe stays queued and the check below returns null.
                    await TryStartNextQueuedRunAsync();
                }
                finally
                {
                    Interlocked.Exchange(ref _isPlaybackLoopRunning, 0);
                }
            }

            if (_state.State.ActiveRun != null &&
                !string.Equals(_state.State.ActiveRun.ProbeId, probeId, StringComparison.OrdinalIgnoreCase))
            {
                _logger.LogInformation(
                    "Adventure run request for hero {HeroId} probe {ProbeId} remains queued behind active probe {ActiveProbeId}; pending {PendingCount}",
                    heroId,
                    probeId,
                    _state.State.ActiveRun.ProbeId,
                    _pendingRequests.Count);
            }

            return _state.State.ActiveRun != null &&
                   string.Equals(_state.State.ActiveRun.ProbeId, probeId, StringComparison.OrdinalIgnoreCase)
                ? ClonePublicSnapshot(_state.State.ActiveRun, false)
                : null;
        }

        /// <summary>
        /// Called on activation and at the start of each public entry. State is written when the
        /// record has never been stored or when recovery changed it.
        /// </summary>
        private async Task EnsureInitializedAsync()
        {
            if (_state.State is null)
            {
                _state.State = new HeroGamePlayState
                {
                    ProcessedProbeIds = new HashSet<string>()
                };
            }

            // Guards against stored state that lacks the processed-id set.
            _state.State.ProcessedProbeIds ??= new HashSet<string>();
            var shouldPersist = !_state.RecordExists;
            // Recovery is skipped while this activation's CompleteRunAsync is running, because
            // IsCompletionInProgress is then set on purpose.
            if (!_isCompletionRunning && TryRecoverStuckCompletion(DateTime.UtcNow))
            {
                shouldPersist = true;
            }

            if (shouldPersist)
            {
                await _state.WriteStateAsync();
            }
        }

        /// <summary>
        /// Clears an IsCompletionInProgress flag left in stored state by a completion that never
        /// reached its final write. Returns true only when state changed and must be persisted.
        /// </summary>
        private bool TryRecoverStuckCompletion(DateTime nowUtc)
        {
            if (!_state.State.IsCompletionInProgress)
            {
                return false;
            }

            var activeRun = _state.State.ActiveRun;
            // A flag with no active run only needs resetting; there is nothing to move into
            // LastCompletedRun.
            if (activeRun == null)
            {
                _logger.LogWarning(
                    "Recovering hero adventure state for hero {HeroId}: completion flag was stuck without an active run",
                    _state.State.LastCompletedRun?.HeroId ?? string.Empty);
                _state.State.CompletionAvailableAtUtc = null;
                _state.State.IsCompletionInProgress = false;
                _state.State.UpdatedAtUtc = nowUtc;
                return true;
            }

            // The run is finished here only when it is already marked completed or its reveal time
            // has passed. Otherwise the flag stays set and the method returns false.
            var alreadyCompletedStatus = string.Equals(activeRun.Status, "completed", StringComparison.OrdinalIgnoreCase);
            var completionRevealReady = _state.State.CompletionAvailableAtUtc.HasValue &&
                                        NormalizeUtc(_state.State.CompletionAvailableAtUtc.Value) <= nowUtc;
            if (!alreadyCompletedStatus && !completionRevealReady)
            {
                return false;
            }

            if (!alreadyCompletedStatus)
            {
                // Sets the same final fields as CompleteRunAsync. It does not report progression,
                // flush history, refresh level data or send a completion message.
                activeRun.Status = "completed";
                activeRun.CurrentStepIndex = activeRun.TotalSteps;
                activeRun.EndsAtUtc = nowUtc;
                if (activeRun.FinalOutcome != null)
                {
                    activeRun.FinalOutcome.ScoreTotal = activeRun.ScoreTotal;
                    // DurationSeconds is rounded and at least 1; for example, a run ending 0.4 s
                    // after it started rounds to 0 and is raised to 1.
                    activeRun.FinalOutcome.DurationSeconds = Math.Max(1, (int)Math.Round((activeRun.EndsAtUtc - activeRun.StartedAtUtc).TotalSeconds));
                }
            }

            _logger.LogInformation(
                "Recovered stuck adventure completion for hero {HeroId} and probe {ProbeId}; active run was cleared during activation",
                activeRun.HeroId,
                activeRun.ProbeId);
            // The copy keeps the outcome, so GetCurrentRunAsync can return the finished result.
            _state.State.LastCompletedRun = CloneRun(activeRun, true);
            _state.State.ActiveRun = null;
            _state.State.CompletionAvailableAtUtc = null;
            _state.State.IsCompletionInProgress = false;
            _state.State.UpdatedAtUtc = nowUtc;
            return true;
        }

        private async Task ProcessPendingQueueAsync()
        {
            // If another loop holds the flag, this call returns at once and leaves new work to
            // that loop.
            if (Interlocked.CompareExchange(ref _isPlaybackLoopRunning, 1, 0) != 0)
            {
                return;
            }

            try
            {
                // Each pass starts the queue head if nothing is active, plays the active run to
                // completion, then pauses before the next request.
                while (true)
                {
                    if (_state.State.ActiveRun == null)
                    {
                        // Returns false only when the queue is empty. A dropped head returns true
                        // but leaves ActiveRun null, so continue moves on to the next request.
                        var started = await TryStartNextQueuedRunAsync();
                        if (!started)
                        {
                            break;
                        }

                        if (_state.State.ActiveRun == null)
                        {
                            continue;
                        }
                    }

                    await ReplayActiveRunAsync();
                    // ActiveRun is still set when replay returned early, for example because a
                    // completion is in progress. The loop stops and a later tick retries.
                    if (_state.State.ActiveRun != null)
                    {
                        break;
                    }

                    if (_pendingRequests.Count > 0)
                    {
                        await Task.Delay(NextRunIntermissionDelay);
                    }
                }
            }
            finally
            {
                // The flag is reset in finally, so an exception from replay or completion does not
                // block later ticks.
                Interlocked.Exchange(ref _isPlaybackLoopRunning, 0);
            }
        }

        /// <summary>
        /// Handles only _pendingRequests[0]. It returns false only for an empty queue; every other
        /// path removes the head, by dropping or starting it, and returns true.
        /// </summary>
        private async Task<bool> TryStartNextQueuedRunAsync()
        {
            if (_pendingRequests.Count == 0)
            {
                return false;
            }

            var request = _pendingRequests[0];
            var probe = request.Probe;
            var heroId = NormalizeRequired(probe.HeroId);
            var probeId = NormalizeRequired(probe.ProbeId);
            if (heroId == null ||
                probeId == null ||
                !string.Equals(heroId, NormalizeRequired(this.GetPrimaryKeyString()), StringComparison.OrdinalIgnoreCase))
            {
                _logger.LogWarning(
                    "Dropping queued adventure request for invalid hero/probe. HeroId={HeroId} ProbeId={ProbeId}",
                    probe.HeroId,
                    probe.ProbeId);
                await RemovePendingRequestAsync(0);
                return true;
            }

            // A probe that already produced the last completed run, or that appears in
            // ProcessedProbeIds, is dropped without starting.
            if (_state.State.LastCompletedRun != null &&
                string.Equals(_state.State.LastCompletedRun.ProbeId, probeId, StringComparison.OrdinalIgnoreCase))
            {
                await RemovePendingRequestAsync(0);
                return true;
            }

            if (_state.State.ProcessedProbeIds.Contains(probeId))
            {
                await RemovePendingRequestAsync(0);
                return true;
            }

            // The hero is loaded in its own unit of work; if it is missing, the request is
            // dropped.
            var hero = await LoadHeroContextAsync(heroId);
            if (hero == null)
            {
                _logger.LogWarning("Cannot start queued adventure run for missing hero {HeroId}", heroId);
                await RemovePendingRequestAsync(0);
                return true;
            }

            if (request.ShouldConsumePower)
            {
                var powerGrain = _grainFactory.GetQuavazoGrain();
                // The cost passed is at least 1; for example, a CostPowerM of 0 or -5 becomes 1.
                // If the cost is not applied, the request is dropped and nothing is marked
                // processed.
                var consumeResult = await powerGrain.TryConsumeHeroBoundPowerAsync(
                    heroId,
                    probeId,
                    Math.Max(1L, probe.CostPowerM),
                    NormalizeUtc(request.OccurredAtUtc));
                if (!consumeResult.WasApplied)
                {
                    _logger.LogWarning(
                        "Adventure run did not start for hero {HeroId} because the fixed entry cost could not be consumed for probe {ProbeId}",
                        heroId,
                        probeId);
                    await RemovePendingRequestAsync(0);
                    return true;
                }
            }

            // The run is created with the current time as its start. ActiveRun, the processed id
            // and the queue removal are stored in one state write before the snapshot is sent.
            var run = _executionEngine.CreateRun(hero, probe, probeId, DateTime.UtcNow);
            _state.State.ActiveRun = run;
            _state.State.CompletionAvailableAtUtc = null;
            _state.State.ProcessedProbeIds.Add(probeId);
            _pendingRequests.RemoveAt(0);
            _state.State.UpdatedAtUtc = DateTime.UtcNow;
            await _state.WriteStateAsync();
            await _messageService.SendAdventureRunSnapshotUpdatedAsync(ClonePublicSnapshot(run, false));
            return true;
        }

        private async Task ReplayActiveRunAsync()
        {
            // Reveals the remaining steps in StepIndex order, each no earlier than its
            // ScheduledAtUtc. It then waits until CompletionAvailableAtUtc and completes the run.
            var run = _state.State.ActiveRun;
            if (run == null || _state.State.IsCompletionInProgress)
            {
                return;
            }

            while (true)
            {
                // ActiveRun and the completion flag are re-read on each pass because interleaved
                // calls can change state during the awaits.
                run = _state.State.ActiveRun;
                if (run == null || _state.State.IsCompletionInProgress)
                {
                    return;
                }

                // Steps already marked revealed in stored state are skipped, so playback resumes
                // at the first unrevealed step. Steps whose time has passed are revealed without
                // waiting.
                var nextStep = run.Steps
                    .Where(item => !item.IsRevealed)
                    .OrderBy(item => item.StepIndex)
                    .FirstOrDefault();
                if (nextStep == null)
                {
                    break;
                }

                var delay = ResolveDelayUntil(nextStep.ScheduledAtUtc);
                if (delay > TimeSpan.Zero)
                {
                    await Task.Delay(delay);
                }

                var nowUtc = DateTime.UtcNow;
                nextStep.IsRevealed = true;
                // For example, revealing StepIndex 2 when CurrentStepIndex is 1 sets it to 3; it
                // never moves backward.
                run.CurrentStepIndex = Math.Max(run.CurrentStepIndex, nextStep.StepIndex + 1);
                run.ScoreTotal += nextStep.ScoreDelta;

                // After the last step is revealed, completion is set to now plus 2 seconds and
                // copied onto the run so clients see when the result arrives.
                if (run.Steps.All(item => item.IsRevealed))
                {
                    _state.State.CompletionAvailableAtUtc = nowUtc.Add(CompletionRevealDelay);
                    run.ResultRevealAtUtc = _state.State.CompletionAvailableAtUtc;
                }

                // Each reveal is persisted before the step message and then the snapshot message
                // are sent.
                _state.State.UpdatedAtUtc = DateTime.UtcNow;
                await _state.WriteStateAsync();
                var snapshot = ClonePublicSnapshot(run, false);
                await _messageService.SendAdventureRunStepUpdatedAsync(snapshot, CloneStep(nextStep));
                await _messageService.SendAdventureRunSnapshotUpdatedAsync(snapshot);
            }

            // When every step was already revealed, such as on resume after reactivation, the
            // stored reveal time is reused. Only when none was stored is now plus 2 seconds used.
            var completionAvailableAtUtc = _state.State.CompletionAvailableAtUtc ?? DateTime.UtcNow.Add(CompletionRevealDelay);
            _state.State.CompletionAvailableAtUtc = completionAvailableAtUtc;
            run.ResultRevealAtUtc = completionAvailableAtUtc;
            _state.State.UpdatedAtUtc = DateTime.UtcNow;
            await _state.WriteStateAsync();

            var completionDelay = ResolveDelayUntil(completionAvailableAtUtc);
            if (completionDelay > TimeSpan.Zero)
            {
                await Task.Delay(completionDelay);
            }

            // run is the object held in ActiveRun, so CompleteRunAsync's changes go straight into
            // the stored state.
            await CompleteRunAsync(run, DateTime.UtcNow);
        }

        private async Task RemovePendingRequestAsync(int index)
        {
            // An out-of-range index is ignored and nothing is written.
            if (index < 0 || index >= _pendingRequests.Count)
            {
                return;
            }

            _pendingRequests.RemoveAt(index);
            _state.State.UpdatedAtUtc = DateTime.UtcNow;
            await _state.WriteStateAsync();
        }

        /// <summary>
        /// Completes in two writes. The first persists IsCompletionInProgress; the second, after
        /// the outcome is filled and progression is reported, moves the run to LastCompletedRun. On
        /// any exception the catch clears the flag and rethrows, leaving ActiveRun set so a later
        /// tick can complete it again.
        /// </summary>
        private async Task CompleteRunAsync(AdventureRunSnapshotDto run, DateTime completedAtUtc)
        {
            // Prevents a second completion while one is already in progress.
            if (_state.State.IsCompletionInProgress)
            {
                return;
            }

            _isCompletionRunning = true;
            _state.State.IsCompletionInProgress = true;
            _state.State.UpdatedAtUtc = DateTime.UtcNow;

            try
            {
                await _state.WriteStateAsync();
                run.Status = "completed";
                run.CurrentStepIndex = run.TotalSteps;
                run.EndsAtUtc = completedAtUtc;
                var outcome = run.FinalOutcome;
                if (outcome != null)
                {
                    outcome.ScoreTotal = run.ScoreTotal;
                    outcome.DurationSeconds = Math.Max(1, (int)Math.Round((run.EndsAtUtc - run.StartedAtUtc).TotalSeconds));
                    var progressionGrain = _grainFactory.GetHeroProgressionGrain();
                    // GrantedExperience prefers RequestedXpDelta when it is non-zero; for example,
                    // requested 0 with XpDelta 15 grants 15. RunId is used as the execution
                    // message id, source identity and adventure run id.
                    await progressionGrain.ReportExecutionAndFlushAsync(new HeroProgressionEvent
                    {
                        HeroId = run.HeroId,
                        ExecutionMessageId = run.RunId,
                        CompletedAtUtc = completedAtUtc,
                        GrantedExperience = outcome.RequestedXpDelta != 0 ? outcome.RequestedXpDelta : outcome.XpDelta,
                        SourceType = HeroProgressionSourceType.QuavazoAdventure,
                        SourceIdentity = run.RunId,
                        ConsumedPowerM = run.CostPowerM,
                        AdventureRunId = run.RunId,
                        AdventurePluginId = run.PluginId,
                        AdventureSceneId = run.SceneId,
                        AdventureOutcomeFlavorId = outcome.OutcomeFlavorId,
                        AdventureResultTier = outcome.ResultTier,
                        AdventureCompletionKey = outcome.CompletionKey,
                        AdventureTextArgs = outcome.TextArgs.Count > 0
                            ? new Dictionary<string, string>(outcome.TextArgs, StringComparer.OrdinalIgnoreCase)
                            : null
                    });
                    // Both calls finish before the hero context is reloaded, so the level fields
                    // copied onto the outcome are read after them.
                    await _grainFactory.GetHeroHistoryGrain().FlushAsync();

                    var heroContext = await LoadHeroContextAsync(run.HeroId);
                    // If the hero cannot be loaded, the outcome keeps its earlier level values.
                    if (heroContext != null)
                    {
                        outcome.CurrentLevel = heroContext.CurrentLevel;
                        outcome.CurrentLevelStartExperience = heroContext.CurrentLevelStartExperience;
                        outcome.NextLevelExperience = heroContext.NextLevelExperience;
                        outcome.TotalExperienceAfter = heroContext.TotalExperience;
                        outcome.RemainingExperienceToNextLevel = heroContext.RemainingExperienceToNextLevel;
                    }
                }

                _isCompletionRunning = false;
                // Final state is written before the completion message is sent, so clients are
                // told only after the result is stored.
                _state.State.LastCompletedRun = CloneRun(run, true);
                _state.State.ActiveRun = null;
                _state.State.CompletionAvailableAtUtc = null;
                _state.State.IsCompletionInProgress = false;
                _state.State.UpdatedAtUtc = DateTime.UtcNow;
                await _state.WriteStateAsync();

                await _messageService.SendAdventureRunCompletedAsync(ClonePublicSnapshot(run, true));
            }
            catch
            {
                // Clears the flags so recovery and later completion attempts are not blocked, then
                // rethrows to the playback loop.
                _isCompletionRunning = false;
                _state.State.IsCompletionInProgress = false;
                _state.State.UpdatedAtUtc = DateTime.UtcNow;
                await _state.WriteStateAsync();
                throw;
            }
        }

        private async Task<AdventureHeroContext?> LoadHeroContextAsync(string heroId)
        {
            // Each load runs in its own unit-of-work scope through HeroGamePlayGrainDbService.
            return await _serviceProvider.RunInUoWAsync<HeroGamePlayGrainDbService, AdventureHeroContext?>(
                async dbService => await dbService.LoadHeroContextAsync(heroId));
        }

        private async Task OnTickAsync(CancellationToken cancellationToken)
        {
            try
            {
                // Failures are logged, not rethrown, so one failed tick does not affect the
                // following ticks.
                await ProcessPendingQueueAsync();
            }
            catch (Exception ex)
            {
                _logger.LogWarning(
                    ex,
                    "Failed to process hero adventure playback queue for hero {HeroId}",
                    NormalizeRequired(this.GetPrimaryKeyString()) ?? string.Empty);
            }
        }

        private static AdventureRunSnapshotDto ClonePublicSnapshot(AdventureRunSnapshotDto source, bool includeOutcome)
        {
            // Every snapshot returned or sent passes through here; includeOutcome false hides
            // FinalOutcome while a run is active.
            return CloneRun(source, includeOutcome);
        }

        private static AdventureRunSnapshotDto CloneRun(AdventureRunSnapshotDto source, bool includeOutcome)
        {
            // Deep copy: the dictionaries and the step list are new, so stored copies and sent
            // snapshots do not share mutable objects with the active run. TextArgs always ends up
            // with a case-insensitive comparer.
            return new AdventureRunSnapshotDto
            {
                RunId = source.RunId,
                ProbeId = source.ProbeId,
                HeroId = source.HeroId,
                HeroName = source.HeroName,
                Status = source.Status,
                PluginId = source.PluginId,
                StyleId = source.StyleId,
                SceneId = source.SceneId,
                SceneTitleKey = source.SceneTitleKey,
                SceneSummaryKey = source.SceneSummaryKey,
                SceneDescriptionKey = source.SceneDescriptionKey,
                FallbackTitle = source.FallbackTitle,
                FallbackSummary = source.FallbackSummary,
                FallbackDescription = source.FallbackDescription,
                CostPowerM = source.CostPowerM,
                StartedAtUtc = source.StartedAtUtc,
                EndsAtUtc = source.EndsAtUtc,
                CurrentStepIndex = source.CurrentStepIndex,
                TotalSteps = source.TotalSteps,
                ScoreTotal = source.ScoreTotal,
                TextArgs = new Dictionary<string, string>(source.TextArgs, StringComparer.OrdinalIgnoreCase),
                Steps = source.Steps.Select(CloneStep).ToList(),
                ResultRevealAtUtc = source.ResultRevealAtUtc,
                FinalOutcome = includeOutcome && source.FinalOutcome != null ? CloneOutcome(source.FinalOutcome) : null
            };
        }

        private static AdventureRunStepDto CloneStep(AdventureRunStepDto source)
        {
            return new AdventureRunStepDto
            {
                StepIndex = source.StepIndex,
                PluginId = source.PluginId,
                PlaylistId = source.PlaylistId,
                SceneId = source.SceneId,
                SituationId = source.SituationId,
                EventType = source.EventType,
                ScheduledAtUtc = source.ScheduledAtUtc,
                TitleKey = source.TitleKey,
                SummaryKey = source.SummaryKey,
                DescriptionKey = source.DescriptionKey,
                FallbackTitle = source.FallbackTitle,
                FallbackSummary = source.FallbackSummary,
                FallbackDescription = source.FallbackDescription,
                TextArgs = new Dictionary<string, string>(source.TextArgs, StringComparer.OrdinalIgnoreCase),
                ScoreDelta = source.ScoreDelta,
                IsRevealed = source.IsRevealed
            };
        }

        private static AdventureOutcomeDto CloneOutcome(AdventureOutcomeDto source)
        {
            return new AdventureOutcomeDto
            {
                PluginId = source.PluginId,
                PlaylistId = source.PlaylistId,
                OutcomeFlavorId = source.OutcomeFlavorId,
                ResultTier = source.ResultTier,
                CompletionKey = source.CompletionKey,
                FallbackCompletion = source.FallbackCompletion,
                XpDelta = source.XpDelta,
                RequestedXpDelta = source.RequestedXpDelta,
                ScoreTotal = source.ScoreTotal,
                DurationSeconds = source.DurationSeconds,
                WasClampedToLevelFloor = source.WasClampedToLevelFloor,
                TextArgs = new Dictionary<string, string>(source.TextArgs, StringComparer.OrdinalIgnoreCase),
                CurrentLevel = source.CurrentLevel,
                CurrentLevelStartExperience = source.CurrentLevelStartExperience,
                NextLevelExperience = source.NextLevelExperience,
                TotalExperienceAfter = source.TotalExperienceAfter,
                RemainingExperienceToNextLevel = source.RemainingExperienceToNextLevel
            };
        }

        private static AdventureProbePayloadDto CloneProbe(AdventureProbePayloadDto source)
        {
            return new AdventureProbePayloadDto
            {
                ProbeId = source.ProbeId,
                HeroId = source.HeroId,
                HeroName = source.HeroName,
                PluginId = source.PluginId,
                StyleId = source.StyleId,
                SceneId = source.SceneId,
                SceneTitleKey = source.SceneTitleKey,
                SceneSummaryKey = source.SceneSummaryKey,
                FallbackTitle = source.FallbackTitle,
                FallbackSummary = source.FallbackSummary,
                CostPowerM = source.CostPowerM,
                CreatedAtUtc = source.CreatedAtUtc,
                ExpiresAtUtc = source.ExpiresAtUtc,
                TextArgs = new Dictionary<string, string>(source.TextArgs, StringComparer.OrdinalIgnoreCase)
            };
        }

        /// <summary>
        /// A step due 3 s from now gives a 3 s delay; a time already past gives zero.
        /// </summary>
        private static TimeSpan ResolveDelayUntil(DateTime scheduledAtUtc)
        {
            var delay = NormalizeUtc(scheduledAtUtc) - DateTime.UtcNow;
            return delay > TimeSpan.Zero ? delay : TimeSpan.Zero;
        }

        private static DateTime NormalizeUtc(DateTime value)
        {
            // A default value becomes the current time. Other values go through ToUniversalTime,
            // which leaves Utc values unchanged and treats Local and Unspecified values as local
            // time.
            return value == default ? DateTime.UtcNow : value.ToUniversalTime();
        }

        private static string? NormalizeRequired(string? value)
        {
            // Null, empty or whitespace becomes null; anything else is trimmed, so " p1 " becomes
            // "p1".
            return string.IsNullOrWhiteSpace(value) ? null : value.Trim();
        }

        private static bool IsMissingGrainRuntime(InvalidOperationException ex)
        {
            // Matches on the message text only, ignoring case.
            return ex.Message.Contains("outside of the Orleans creation process", StringComparison.OrdinalIgnoreCase) ||
                   ex.Message.Contains("no runtime was specified", StringComparison.OrdinalIgnoreCase);
        }
    }
}
