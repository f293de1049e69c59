/*
 * Runs a timed, persisted round loop for a global game driver. On each timer tick,
 * RunProbeCycleAsync either moves an unfinished round forward or plans a new one. Planning
 * reconciles hero bindings, keeps enabled heroes that are not running, and draws a reproducible,
 * balance-limited subset through a shuffle seeded by the round id. Each drawn hero then gets a
 * probe message. A matching ack marks the round as settling, asks the quavazo grain to apply the
 * settlement, trims the draws to the applied count, and starts a settled run on each hero's
 * game-play grain. State is written after each transition, so a later cycle can resume the round.
 */
using System.Security.Cryptography;
using System.Text;
using Orleans;
using Orleans.Concurrency;
using Orleans.Runtime;
using CalsaBex.Application;
using CalsaBex.Application.Contracts.Configuration;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.DomainServices;
using CalsaBex.Orleans.State;
using CalsaBex.SignalR;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace CalsaBex.Orleans;

/// <summary>
/// Global heartbeat for the QuavaZo game-driver round.
/// Every cycle draws a stable number of idle heroes that the public pool can fund and sends each one a probe;
/// the first valid ack settles the round and starts a run for every drawn hero.
/// </summary>
[Reentrant]
internal sealed class GameDriverGrain : Grain, IGameDriverGrain
{
    /// <summary>
    /// Values stored in a round's SettlementStatus. A failed settlement is stored as the failed
    /// value followed by a colon and the failure code, so readers must not expect an exact match
    /// against SettlementStatusFailed.
    /// </summary>
    internal const string SettlementStatusAwaitingAck = "awaiting-ack";
    internal const string SettlementStatusPlanning = "planning";
    internal const string SettlementStatusSkipped = "skipped";
    internal const string SettlementStatusExpired = "expired";
    internal const string SettlementStatusDispatching = "dispatching";
    internal const string SettlementStatusCompleted = "completed";
    internal const string SettlementStatusFailed = "failed";

    private readonly ILogger<GameDriverGrain> _logger;
    private readonly IOptions<QuavazoGameDriverConfiguration> _options;
    private readonly IMessageService _messageService;
    private readonly AdventurePluginExecutionEngine _executionEngine;
    private readonly IServiceProvider _serviceProvider;
    private readonly IGrainFactory _grainFactory;
    private readonly IPersistentState<GameDriverState> _state;
    /// <summary>
    /// In-memory only and rebuilt on each activation. Disposed and replaced whenever the configured
    /// interval changes or the driver is disabled.
    /// </summary>
    private IGrainTimer? _timer;
    /// <summary>
    /// The interval the current timer was registered with. It is compared against fresh settings so
    /// the timer is re-registered only when the interval actually changes.
    /// </summary>
    private TimeSpan? _scheduledProbeInterval;
    /// <summary>
    /// Set while an ack settlement is awaiting calls. Because the grain is reentrant, a timer cycle
    /// can interleave at those awaits; this flag makes that cycle stop before it touches the round.
    /// </summary>
    private bool _settlementInProgress;

    /// <summary>
    /// The persistent state is bound to the storage provider named "Default" under the state name
    /// "quavazo-game-driver".
    /// </summary>
    public GameDriverGrain(
        ILogger<GameDriverGrain> logger,
        IOptions<QuavazoGameDriverConfiguration> options,
        IMessageService messageService,
        AdventurePluginExecutionEngine executionEngine,
        IServiceProvider serviceProvider,
        IGrainFactory grainFactory,
        [PersistentState("quavazo-game-driver", "Default")] IPersistentState<GameDriverState> state)
    {
        _logger = logger;
        _options = options;
        _messageService = messageService;
        _executionEngine = executionEngine;
        _serviceProvider = serviceProvider;
        _grainFactory = grainFactory;
        _state = state;
    }

    /// <summary>
    /// Initializes state before configuring the timer, so the first tick always sees a non-null,
    /// normalized state object.
    /// </summary>
    public override async Task OnActivateAsync(CancellationToken cancellationToken)
    {
        await base.OnActivateAsync(cancellationToken);
        await EnsureInitializedAsync();
        await EnsureProbeTimerConfiguredAsync();
    }

    /// <summary>
    /// Disposing the timer stops further ticks for this activation. The next activation registers a
    /// new one.
    /// </summary>
    public override async Task OnDeactivateAsync(DeactivationReason reason, CancellationToken cancellationToken)
    {
        _timer?.Dispose();
        await base.OnDeactivateAsync(reason, cancellationToken);
    }

    /// <summary>
    /// Idempotent, and called at the start of every public entry point. It normalizes any loaded
    /// rounds and writes state only when no stored record exists yet, creating the record on first
    /// use.
    /// </summary>
    public async Task EnsureInitializedAsync()
    {
        _state.State ??= new GameDriverState();
        NormalizeState();

        if (!_state.RecordExists)
        {
            await _state.WriteStateAsync();
        }
    }

    /// <summary>
    /// Re-reads the settings so a changed interval or enabled flag takes effect without waiting for
    /// the next tick.
    /// </summary>
    public async Task RefreshConfigurationAsync()
    {
        await EnsureInitializedAsync();
        await EnsureProbeTimerConfiguredAsync();
    }

    /// <summary>
    /// Each timer tick runs this once. At most one round is active at a time: if a stored round
    /// exists, the cycle only advances that round and returns without planning a new one.
    /// </summary>
    public async Task RunProbeCycleAsync()
    {
        await EnsureInitializedAsync();
        var runtimeSettings = await ResolveRuntimeSettingsAsync();
        await EnsureProbeTimerConfiguredAsync(runtimeSettings);
        // The timer is reconfigured before this check, so disabling the driver also disposes the
        // timer.
        if (!runtimeSettings.Enabled)
        {
            return;
        }

        if (await ResumeActiveRoundIfNeededAsync())
        {
            return;
        }

        // Hero bindings are reconciled against the ids of heroes loaded from the database before
        // any selection. The snapshot returned by that call supplies the public balance used
        // below.
        var persistedHeroes = await LoadPersistedHeroesAsync();
        var quavazoGrain = _grainFactory.GetQuavazoGrain();
        var quavazoSnapshot = await quavazoGrain.ReconcileHeroBindingsAsync(new QuavazoHeroBindingReconciliationRequest
        {
            ValidHeroIds = persistedHeroes.Select(hero => hero.Id.ToString()).ToList(),
            Reason = "game-driver-cycle",
            OccurredAtUtc = DateTime.UtcNow,
        });

        var availableHeroes = await ResolveAvailableHeroesAsync(persistedHeroes);
        if (availableHeroes.Count == 0)
        {
            _logger.LogInformation("Skipping QuavaZo round because no eligible hero is currently available");
            return;
        }

        // Quick exit when the public balance is below one entry cost. In that case
        // BuildPlannedRound would compute zero affordable draws anyway.
        if (!CanRunAnyDraw(quavazoSnapshot.Snapshot, availableHeroes))
        {
            _logger.LogInformation("Skipping QuavaZo round because the public pool cannot fund any active hero");
            return;
        }

        var createdAtUtc = DateTime.UtcNow;
        var planned = BuildPlannedRound(quavazoSnapshot.Snapshot, availableHeroes, createdAtUtc, runtimeSettings.AckWindowSeconds);
        // Every probe creation returned null, so nothing can be acked. The round is archived at
        // once as skipped instead of being left active until it expires.
        if (planned.SuccessfulDraws.Count == 0)
        {
            planned.Round.IsSettled = true;
            planned.Round.SettledAtUtc = createdAtUtc;
            planned.Round.FollowUpCompletedAtUtc = createdAtUtc;
            planned.Round.SettlementStatus = SettlementStatusSkipped;
            _state.State.LastCompletedRound = CloneRound(planned.Round);
            _state.State.LastCompletedRoundId = planned.Round.RoundId;
            _state.State.ActiveRound = null;
            await _state.WriteStateAsync();
            return;
        }

        // The active round is persisted before the probes go out, so an ack that arrives during
        // sending finds the round in state.
        _state.State.ActiveRound = CloneRound(planned.Round);
        await _state.WriteStateAsync();
        await DispatchProbeRequestsAsync(_state.State.ActiveRound);
    }

    /// <summary>
    /// Accepts the first valid ack for the active round. The checks, in order, are: a round exists;
    /// it is neither settled nor already requested; the ack time is within the expiry; and both the
    /// probe id and the hero id match a draw, compared case-insensitively.
    /// </summary>
    public async Task AcknowledgeProbeAsync(QuavazoGameProbeAckRequest request)
    {
        ArgumentNullException.ThrowIfNull(request);
        await EnsureInitializedAsync();

        var activeRound = _state.State.ActiveRound;
        if (activeRound is null)
        {
            _logger.LogInformation("Ignoring QuavaZo probe ack for probe {ProbeId} because no active round exists", request.ProbeId);
            return;
        }

        NormalizeRoundState(activeRound);
        // Duplicate acks stop here. The fields that set SettlementRequestedAtUtc below are
        // assigned with no await after this check, so an interleaved second ack sees the first
        // ack's request.
        if (activeRound.IsSettled || activeRound.SettlementRequestedAtUtc.HasValue)
        {
            _logger.LogInformation("Ignoring QuavaZo probe ack for probe {ProbeId} because round {RoundId} is already settling or settled", request.ProbeId, activeRound.RoundId);
            return;
        }

        // An unset ack time falls back to the current time. Otherwise the caller's time is
        // converted to UTC before comparing it with the expiry.
        var acknowledgedAtUtc = request.AcknowledgedAtUtc == default
            ? DateTime.UtcNow
            : request.AcknowledgedAtUtc.ToUniversalTime();
        if (acknowledgedAtUtc > activeRound.ExpiresAtUtc)
        {
            _logger.LogInformation("Ignoring late QuavaZo probe ack for probe {ProbeId}; round {RoundId} expired at {ExpiresAtUtc}", request.ProbeId, activeRound.RoundId, activeRound.ExpiresAtUtc.ToString("o"));
            return;
        }

        var matchedDraw = activeRound.SuccessfulDraws
            .FirstOrDefault(item => item.Probe is not null
                && string.Equals(item.Probe.ProbeId, request.ProbeId, StringComparison.OrdinalIgnoreCase)
                && string.Equals(item.HeroId, request.HeroId, StringComparison.OrdinalIgnoreCase));
        if (matchedDraw?.Probe is null)
        {
            _logger.LogInformation("Ignoring QuavaZo probe ack for probe {ProbeId} hero {HeroId}; it does not belong to active round {RoundId}", request.ProbeId, request.HeroId, activeRound.RoundId);
            return;
        }

        // The acked draw's probe becomes the round's Probe, and the connection id is recorded,
        // before the planning state is persisted.
        activeRound.Probe = CloneProbe(matchedDraw.Probe);
        activeRound.AckConnectionId = NormalizeRequired(request.ConnectionId);
        activeRound.SettlementRequestedAtUtc = acknowledgedAtUtc;
        activeRound.SettlementStatus = SettlementStatusPlanning;
        // Reset in finally so an exception during settlement does not leave cycles permanently
        // blocked. A later cycle then resumes from the persisted SettlementRequestedAtUtc.
        _settlementInProgress = true;
        try
        {
            await _state.WriteStateAsync();
            _logger.LogInformation("Accepted QuavaZo probe ack for probe {ProbeId} hero {HeroId}; settling round {RoundId}", request.ProbeId, request.HeroId, activeRound.RoundId);

            await SettleAndDispatchRoundAsync(activeRound, acknowledgedAtUtc);
        }
        finally
        {
            _settlementInProgress = false;
        }
    }

    /// <summary>
    /// Only logs the report. No state is read or changed beyond initialization.
    /// </summary>
    public async Task ReportAdventureReadinessAsync(QuavazoAdventureReadinessReportRequest request)
    {
        ArgumentNullException.ThrowIfNull(request);
        await EnsureInitializedAsync();
        _logger.LogInformation("Ignoring deprecated QuavaZo adventure readiness report for connection {ConnectionId}", NormalizeRequired(request.ConnectionId) ?? "<unknown>");
    }

    public async Task ClearAdventureReadinessAsync(string connectionId)
    {
        await EnsureInitializedAsync();
        _logger.LogInformation("Ignoring deprecated QuavaZo adventure readiness clear for connection {ConnectionId}", NormalizeRequired(connectionId) ?? "<unknown>");
    }

    /// <summary>
    /// Returns a deep clone, so callers cannot mutate the grain's stored round. The active round is
    /// preferred over the last completed one.
    /// </summary>
    public Task<GameDriverProbeRoundSnapshot?> GetCurrentProbeRoundAsync()
    {
        var round = _state.State.ActiveRound ?? _state.State.LastCompletedRound;
        return Task.FromResult(round is null ? null : CloneRound(round));
    }

    /// <summary>
    /// Decides hit or miss for each hero independently, from a hash of the round id and hero id.
    /// The result is deduplicated, trimmed and sorted case-insensitively. An empty or whitespace
    /// round id yields no hits.
    /// </summary>
    internal static IReadOnlyList<string> PlanIndividualHitHeroIds(string roundId, IEnumerable<string> candidateHeroIds)
    {
        var normalizedRoundId = NormalizeRequired(roundId);
        if (normalizedRoundId is null)
        {
            return [];
        }

        return candidateHeroIds
            .Select(NormalizeRequired)
            .Where(item => item is not null)
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .OrderBy(item => item, StringComparer.OrdinalIgnoreCase)
            .Where(heroId => heroId is not null && ShouldIndividualDrawHit(normalizedRoundId, heroId))
            .Select(heroId => heroId!)
            .ToList();
    }

    /// <summary>
    /// Picks one uncovered hero reproducibly. The candidates are sorted, then shuffled with a seed
    /// built from the round id and the full sorted list, and the first entry is returned. Adding or
    /// removing any candidate therefore can change the pick.
    /// </summary>
    internal static string? SelectStableSupplementTarget(string roundId, IEnumerable<string> uncoveredHeroIds)
    {
        var normalizedRoundId = NormalizeRequired(roundId);
        if (normalizedRoundId is null)
        {
            return null;
        }

        var orderedUncoveredHeroIds = uncoveredHeroIds
            .Select(NormalizeRequired)
            .Where(item => item is not null)
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .OrderBy(item => item, StringComparer.OrdinalIgnoreCase)
            .Select(item => item!)
            .ToList();
        if (orderedUncoveredHeroIds.Count == 0)
        {
            return null;
        }

        var random = new Random(ComputeStableSeed("supplement|" + normalizedRoundId + "|" + string.Join('|', orderedUncoveredHeroIds)));
        // Fisher–Yates shuffle. Each position from the end swaps with a random index at or below
        // it, giving every ordering of the candidates a reachable outcome.
        for (var index = orderedUncoveredHeroIds.Count - 1; index > 0; index--)
        {
            var swapIndex = random.Next(index + 1);
            (orderedUncoveredHeroIds[index], orderedUncoveredHeroIds[swapIndex]) = (orderedUncoveredHeroIds[swapIndex], orderedUncoveredHeroIds[index]);
        }

        return orderedUncoveredHeroIds[0];
    }

    /// <summary>
    /// Splits active heroes into individual hits and uncovered heroes. Example: active [a, b, c],
    /// bound-eligible [b, c, d], and only c and d hash to a hit. The hits are then [c], because d
    /// is not active. The uncovered heroes are [a, b], and one of them becomes the supplement
    /// target only if canUsePublicSupplement is true.
    /// </summary>
    internal static RoundTargetPlan PlanRoundTargets(
        string roundId,
        IEnumerable<string> activeHeroIds,
        IEnumerable<string> heroBoundEligibleHeroIds,
        bool canUsePublicSupplement)
    {
        var orderedActiveHeroIds = activeHeroIds
            .Select(NormalizeRequired)
            .Where(item => item is not null)
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .OrderBy(item => item, StringComparer.OrdinalIgnoreCase)
            .Select(item => item!)
            .ToList();
        var activeLookup = orderedActiveHeroIds.ToHashSet(StringComparer.OrdinalIgnoreCase);
        var individualHitHeroIds = PlanIndividualHitHeroIds(roundId, heroBoundEligibleHeroIds)
            .Where(activeLookup.Contains)
            .ToList();
        var uncoveredHeroIds = orderedActiveHeroIds
            .Except(individualHitHeroIds, StringComparer.OrdinalIgnoreCase)
            .ToList();

        var publicSupplementTargetHeroId = canUsePublicSupplement && uncoveredHeroIds.Count > 0
            ? SelectStableSupplementTarget(roundId, uncoveredHeroIds)
            : null;

        return new RoundTargetPlan(individualHitHeroIds, uncoveredHeroIds, publicSupplementTargetHeroId);
    }

    /// <summary>
    /// Returns true whenever a stored round exists, so the caller does not plan a new one. Which
    /// branch runs depends on how far the round progressed before the last write.
    /// </summary>
    private async Task<bool> ResumeActiveRoundIfNeededAsync()
    {
        var activeRound = _state.State.ActiveRound;
        if (activeRound is null)
        {
            return false;
        }

        if (_settlementInProgress)
        {
            return true;
        }

        NormalizeRoundState(activeRound);
        if (!activeRound.IsSettled)
        {
            // An ack was accepted but settlement did not finish, for example because the
            // activation stopped mid-way. Settlement is re-run using the originally recorded ack
            // time.
            if (activeRound.SettlementRequestedAtUtc.HasValue)
            {
                await SettleAndDispatchRoundAsync(activeRound, activeRound.SettlementRequestedAtUtc.Value);
                return true;
            }

            // The round is still open, so probes are re-sent on every cycle until an ack arrives
            // or the round expires.
            if (activeRound.ExpiresAtUtc > DateTime.UtcNow)
            {
                await DispatchProbeRequestsAsync(activeRound);
                return true;
            }

            // The round expired without an ack. It is archived with expired status, and no
            // settlement request is sent.
            activeRound.SettledAtUtc = DateTime.UtcNow;
            activeRound.FollowUpCompletedAtUtc = activeRound.SettledAtUtc;
            activeRound.SettlementStatus = SettlementStatusExpired;
            CompleteRound(activeRound);
            await _state.WriteStateAsync();
            return true;
        }

        // The round is settled but some hero runs were not started, because a call returned null
        // or threw. The retry uses the stored settlement time.
        if (HasPendingDispatch(activeRound))
        {
            await DispatchSuccessfulDrawsAsync(activeRound, activeRound.SettledAtUtc ?? DateTime.UtcNow);
            return true;
        }

        // The round is settled and every draw was dispatched, but the archive step did not happen.
        // The round is moved to LastCompletedRound here.
        _state.State.LastCompletedRound = CloneRound(activeRound);
        _state.State.LastCompletedRoundId = activeRound.RoundId;
        _state.State.ActiveRound = null;
        await _state.WriteStateAsync();
        return true;
    }

    /// <summary>
    /// Builds an unsettled round without touching state. The hero count is the smallest of three
    /// limits: a round-derived count (1 to 5), the number of available heroes, and what the balance
    /// affords. Example: the round id yields 4, there are 3 heroes, and balance 250 at cost 100
    /// affords 2, so 2 heroes are drawn.
    /// </summary>
    private PlannedRound BuildPlannedRound(
        QuavazoSnapshot quavazoSnapshot,
        IReadOnlyList<AdventureHeroContext> availableHeroes,
        DateTime createdAtUtc,
        int ackWindowSeconds)
    {
        // A fresh GUID in "N" format (32 hex digits without hyphens). It serves as both the round
        // id and the round-level probe id, and it seeds all later shuffles.
        var roundId = Guid.NewGuid().ToString("N");
        var availableHeroIds = availableHeroes.Select(hero => hero.HeroId).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
        var availableHeroesById = availableHeroes.ToDictionary(hero => hero.HeroId, StringComparer.OrdinalIgnoreCase);
        var successfulDraws = new List<GameDriverRoundDispatchProbe>();
        var normalizedCreatedAtUtc = createdAtUtc == default ? DateTime.UtcNow : createdAtUtc.ToUniversalTime();
        var normalizedExpiresAtUtc = normalizedCreatedAtUtc.AddSeconds(Math.Max(1, ackWindowSeconds));
        // Negative balances count as 0, and the cost is floored at 1 so the division cannot be by
        // zero. The result is capped at int.MaxValue before the cast.
        var maxAffordableDrawCount = (int)Math.Min(
            int.MaxValue,
            Math.Max(0L, quavazoSnapshot.PublicBalance) / Math.Max(1L, _executionEngine.AdventureEntryCostPower));
        var stableHeroOrderCount = ResolveStableDrawCount(roundId);
        var drawableCount = Math.Min(
            stableHeroOrderCount,
            Math.Min(availableHeroIds.Count, maxAffordableDrawCount));

        foreach (var heroId in SelectStableHeroIds(roundId, availableHeroIds, drawableCount))
        {
            // A null probe from the engine drops that hero silently. This can leave fewer draws
            // than drawableCount, and zero draws is handled by the caller as a skipped round.
            var probe = _executionEngine.CreateProbe(availableHeroesById[heroId], BuildProbeId(roundId, heroId, false), normalizedCreatedAtUtc, normalizedExpiresAtUtc);
            if (probe is null)
            {
                continue;
            }

            successfulDraws.Add(new GameDriverRoundDispatchProbe
            {
                HeroId = heroId,
                IsPublicSupplement = false,
                Probe = probe,
            });
        }

        var uniqueMatchedHeroIds = successfulDraws
            .Select(item => item.HeroId)
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToList();

        return new PlannedRound(
            new GameDriverProbeRoundSnapshot
            {
                ProbeId = roundId,
                RoundId = roundId,
                CreatedAtUtc = normalizedCreatedAtUtc,
                ExpiresAtUtc = normalizedExpiresAtUtc,
                IsSettled = false,
                Probe = successfulDraws.FirstOrDefault()?.Probe,
                CandidateHeroIds = availableHeroIds,
                IndividualHitHeroIds = uniqueMatchedHeroIds,
                PublicSupplementTargetHeroId = null,
                WasPublicSupplementApplied = false,
                SettlementStatus = SettlementStatusAwaitingAck,
                SettlementRequestedAtUtc = null,
                DispatchedHeroIds = [],
                SuccessfulDraws = successfulDraws.Select(CloneDispatchProbe).ToList(),
            },
            successfulDraws);
    }

    /// <summary>
    /// Can be entered from a fresh ack or on resume. An existing SettlementRequestedAtUtc wins over
    /// occurredAtUtc, so a resumed settlement keeps the original ack time.
    /// </summary>
    private async Task SettleAndDispatchRoundAsync(GameDriverProbeRoundSnapshot activeRound, DateTime occurredAtUtc)
    {
        NormalizeRoundState(activeRound);
        var roundAckedAtUtc = activeRound.SettlementRequestedAtUtc ?? (occurredAtUtc == default
            ? DateTime.UtcNow
            : occurredAtUtc.ToUniversalTime());
        activeRound.SettlementRequestedAtUtc = roundAckedAtUtc;
        activeRound.SettlementStatus = SettlementStatusPlanning;
        await _state.WriteStateAsync();

        // The quavazo grain decides how many of the requested draws it can apply. The result is
        // persisted before any hero run starts, so a crash after this point resumes at dispatch
        // rather than settling twice from this grain.
        var settlementRequest = BuildRoundSettlementRequest(activeRound);
        var settlementResult = await _grainFactory.GetQuavazoGrain().TryApplyRoundSettlementAsync(settlementRequest);
        ApplySettlementResult(activeRound, settlementResult);
        await _state.WriteStateAsync();

        // After a failure or zero applied draws there is nothing to dispatch, and the round is
        // archived directly.
        if (activeRound.SuccessfulDraws.Count == 0)
        {
            CompleteRound(activeRound);
            await _state.WriteStateAsync();
            return;
        }
        await DispatchSuccessfulDrawsAsync(activeRound, settlementResult.OccurredAtUtc);
    }

    /// <summary>
    /// Sends one message per draw that has a probe, in draw order, and awaits each send before the
    /// next.
    /// </summary>
    private async Task DispatchProbeRequestsAsync(GameDriverProbeRoundSnapshot activeRound)
    {
        NormalizeRoundState(activeRound);
        foreach (var draw in activeRound.SuccessfulDraws.Where(item => item.Probe is not null))
        {
            await _messageService.SendQuavazoAdventureProbeRequestedAsync(draw.Probe!);
        }
    }

    /// <summary>
    /// Keeps only the first AppliedDrawCount draws, in planned order, and a negative count is
    /// treated as 0. Example: 3 draws with AppliedDrawCount 2 keeps the first two, and
    /// IndividualHitHeroIds becomes their ids sorted case-insensitively.
    /// </summary>
    private void ApplySettlementResult(GameDriverProbeRoundSnapshot activeRound, QuavazoRoundSettlementResult settlementResult)
    {
        activeRound.IsSettled = true;
        activeRound.SettledAtUtc = settlementResult.OccurredAtUtc;
        activeRound.WasPublicSupplementApplied = false;

        var appliedDrawCount = Math.Max(0, settlementResult.AppliedDrawCount);
        activeRound.IndividualHitHeroIds = activeRound.SuccessfulDraws
            .Take(appliedDrawCount)
            .Select(item => item.HeroId)
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .OrderBy(item => item, StringComparer.OrdinalIgnoreCase)
            .ToList();
        activeRound.SuccessfulDraws = activeRound.SuccessfulDraws
            .Take(appliedDrawCount)
            .Select(CloneDispatchProbe)
            .ToList();
        activeRound.Probe = activeRound.SuccessfulDraws.FirstOrDefault()?.Probe;
        // On a failure code, the status records the code, the follow-up is marked done and the
        // draws are emptied. The caller then archives the round without starting any runs.
        if (settlementResult.FailureCode is not null)
        {
            activeRound.SettlementStatus = $"{SettlementStatusFailed}:{settlementResult.FailureCode}";
            activeRound.FollowUpCompletedAtUtc = settlementResult.OccurredAtUtc;
            activeRound.SuccessfulDraws.Clear();
            return;
        }

        if (activeRound.SuccessfulDraws.Count == 0)
        {
            activeRound.SettlementStatus = SettlementStatusSkipped;
            activeRound.FollowUpCompletedAtUtc = settlementResult.OccurredAtUtc;
            return;
        }

        activeRound.SettlementStatus = SettlementStatusDispatching;
    }

    /// <summary>
    /// Starts a settled run for each drawn hero not yet listed in DispatchedHeroIds. Each success
    /// is persisted immediately, so a retry skips heroes that already started.
    /// </summary>
    private async Task DispatchSuccessfulDrawsAsync(GameDriverProbeRoundSnapshot activeRound, DateTime occurredAtUtc)
    {
        NormalizeRoundState(activeRound);

        foreach (var draw in activeRound.SuccessfulDraws.Where(item => item.Probe is not null)
                     .Where(item => !activeRound.DispatchedHeroIds.Contains(item.HeroId, StringComparer.OrdinalIgnoreCase)))
        {
            try
            {
                var runSnapshot = await _grainFactory.GetHeroGamePlayGrain(draw.HeroId).StartSettledRunAsync(draw.Probe!, occurredAtUtc);
                // A null snapshot leaves the hero out of DispatchedHeroIds. The loop moves on, and
                // the hero stays pending for the next cycle.
                if (runSnapshot is null)
                {
                    _logger.LogInformation(
                        "QuavaZo round {RoundId} consumed power for hero {HeroId} but no adventure run snapshot was produced; leaving dispatch pending for retry",
                        activeRound.RoundId,
                        draw.HeroId);
                    continue;
                }

                activeRound.DispatchedHeroIds.Add(draw.HeroId);
                await _state.WriteStateAsync();
            }
            catch (Exception ex)
            {
                // Any exception ends this pass without updating the status. HasPendingDispatch
                // then makes the next cycle's resume call this method again.
                _logger.LogWarning(ex, "Failed to dispatch QuavaZo round {RoundId} draw for hero {HeroId}", activeRound.RoundId, draw.HeroId);
                return;
            }
        }

        if (HasPendingDispatch(activeRound))
        {
            activeRound.SettlementStatus = SettlementStatusDispatching;
            await _state.WriteStateAsync();
            return;
        }

        // Reached only when no draw with a probe is still undispatched. The round is then marked
        // completed and archived.
        activeRound.FollowUpCompletedAtUtc = DateTime.UtcNow;
        activeRound.SettlementStatus = SettlementStatusCompleted;
        CompleteRound(activeRound);
        await _state.WriteStateAsync();
    }

    /// <summary>
    /// Only changes in-memory state. Every caller writes state afterwards.
    /// </summary>
    private void CompleteRound(GameDriverProbeRoundSnapshot activeRound)
    {
        _state.State.LastCompletedRound = CloneRound(activeRound);
        _state.State.LastCompletedRoundId = activeRound.RoundId;
        _state.State.ActiveRound = null;
    }

    /// <summary>
    /// The event time falls back to the round's creation time when no ack time was recorded. The
    /// per-draw cost is floored at 1, matching the affordability calculation in BuildPlannedRound.
    /// </summary>
    private QuavazoRoundSettlementRequest BuildRoundSettlementRequest(GameDriverProbeRoundSnapshot round)
    {
        return new QuavazoRoundSettlementRequest
        {
            RoundId = round.RoundId,
            OccurredAtUtc = round.SettlementRequestedAtUtc ?? round.CreatedAtUtc,
            RequestedDrawCount = round.SuccessfulDraws.Count,
            ConsumedPowerPerDrawM = Math.Max(1L, _executionEngine.AdventureEntryCostPower),
        };
    }

    private async Task OnProbeTimerAsync(CancellationToken cancellationToken)
    {
        await RunProbeCycleAsync();
    }

    private async Task EnsureProbeTimerConfiguredAsync()
    {
        await EnsureProbeTimerConfiguredAsync(await ResolveRuntimeSettingsAsync());
    }

    /// <summary>
    /// Keeps the existing timer when the interval is unchanged. The first tick fires one full
    /// interval after registration, not immediately.
    /// </summary>
    private async Task EnsureProbeTimerConfiguredAsync(RuntimeSettings runtimeSettings)
    {
        if (!runtimeSettings.Enabled)
        {
            _timer?.Dispose();
            _timer = null;
            _scheduledProbeInterval = null;
            return;
        }

        if (_timer is not null && _scheduledProbeInterval == runtimeSettings.ProbeInterval)
        {
            return;
        }

        _timer?.Dispose();

        try
        {
            _timer = this.RegisterGrainTimer(
                OnProbeTimerAsync,
                runtimeSettings.ProbeInterval,
                runtimeSettings.ProbeInterval);
            _scheduledProbeInterval = runtimeSettings.ProbeInterval;
            _logger.LogInformation("Configured QuavaZo game-driver probe interval to {ProbeIntervalSeconds}s", runtimeSettings.ProbeInterval.TotalSeconds);
        }
        catch (InvalidOperationException ex) when (IsMissingGrainRuntime(ex))
        {
            _timer = null;
            // The interval is recorded even though no timer exists. Because _timer stays null, the
            // next call tries to register again.
            _scheduledProbeInterval = runtimeSettings.ProbeInterval;
            _logger.LogWarning(ex, "Skipping QuavaZo game-driver timer registration because the grain runtime is unavailable");
        }
    }

    /// <summary>
    /// A debug override from the system configuration grain takes precedence over the configured
    /// interval. Both the interval and the ack window are clamped to at least one second; for
    /// example, an override of 0 becomes 1 s.
    /// </summary>
    private async Task<RuntimeSettings> ResolveRuntimeSettingsAsync()
    {
        var systemConfigurationGrain = _grainFactory.GetSystemConfigurationGrain();
        var debugSettings = await systemConfigurationGrain.GetQuavazoGameDriverDebugSettingsAsync();
        var probeIntervalSeconds = debugSettings.ProbeIntervalSecondsOverride ?? _options.Value.ProbeIntervalSeconds;
        var ackWindowSeconds = Math.Max(1, _options.Value.AckWindowSeconds);

        return new RuntimeSettings(
            _options.Value.Enabled,
            TimeSpan.FromSeconds(Math.Max(1, probeIntervalSeconds)),
            ackWindowSeconds);
    }

    /// <summary>
    /// Loads heroes inside a unit of work from the service provider. A null result becomes an empty
    /// list, so callers never see null.
    /// </summary>
    private async Task<List<Hero>> LoadPersistedHeroesAsync()
    {
        return await _serviceProvider.RunInUoWAsync<GameDriverGrainDbService, List<Hero>>(async dbService =>
        {
            return await dbService.LoadPersistedHeroesAsync();
        }) ?? [];
    }

    private async Task<List<AdventureHeroContext>> ResolveAvailableHeroesAsync(IReadOnlyList<Hero> heroes)
    {
        var availableHeroes = new List<AdventureHeroContext>();

        // Only enabled heroes are considered, ordered by level descending and then by name. This
        // order is kept in CandidateHeroIds, while the draw itself re-sorts ids before shuffling.
        foreach (var hero in heroes.Where(hero => hero.IsEnabled).OrderByDescending(hero => hero.CurrentLevel).ThenBy(hero => hero.Name, StringComparer.OrdinalIgnoreCase))
        {
            var heroGrain = _grainFactory.GetHeroGamePlayGrain(hero.Id.ToString());
            var currentRun = await heroGrain.GetCurrentRunAsync();
            // A hero whose current run has status "running" (case-insensitive) is skipped, so one
            // hero never gets two concurrent runs.
            if (currentRun is not null && string.Equals(currentRun.Status, "running", StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }

            availableHeroes.Add(new AdventureHeroContext
            {
                HeroId = hero.Id.ToString(),
                HeroName = hero.Name,
                HeroIcon = hero.Icon,
                CurrentLevel = hero.CurrentLevel,
                TotalExperience = hero.TotalExperience,
                CurrentLevelStartExperience = hero.CurrentLevelStartExperience,
            });
        }

        return availableHeroes;
    }

    /// <summary>
    /// Runs on every EnsureInitializedAsync call, so ReadyConnections is emptied each time and
    /// never carries entries between calls.
    /// </summary>
    private void NormalizeState()
    {
        NormalizeRoundState(_state.State.ActiveRound);
        NormalizeRoundState(_state.State.LastCompletedRound);
        _state.State.ReadyConnections = [];
    }

    /// <summary>
    /// Repairs a loaded round so later code can assume non-null lists and a non-null status.
    /// RoundId and ProbeId fall back to each other, ids are trimmed and deduplicated
    /// case-insensitively, and null draws are dropped.
    /// </summary>
    private static void NormalizeRoundState(GameDriverProbeRoundSnapshot? round)
    {
        if (round is null)
        {
            return;
        }

        // If both ids are blank, RoundId becomes empty and ProbeId then copies that empty value.
        round.RoundId = NormalizeRequired(round.RoundId) ?? NormalizeRequired(round.ProbeId) ?? string.Empty;
        round.ProbeId = NormalizeRequired(round.ProbeId) ?? round.RoundId;
        round.CandidateHeroIds = (round.CandidateHeroIds ?? [])
            .Select(NormalizeRequired)
            .Where(item => item is not null)
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .Select(item => item!)
            .ToList();
        round.IndividualHitHeroIds = (round.IndividualHitHeroIds ?? [])
            .Select(NormalizeRequired)
            .Where(item => item is not null)
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .Select(item => item!)
            .ToList();
        round.DispatchedHeroIds = (round.DispatchedHeroIds ?? [])
            .Select(NormalizeRequired)
            .Where(item => item is not null)
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .Select(item => item!)
            .ToList();
        round.SuccessfulDraws = (round.SuccessfulDraws ?? [])
            .Where(item => item is not null)
            .Select(CloneDispatchProbe)
            .ToList();
        round.SettlementStatus ??= string.Empty;
    }

    /// <summary>
    /// A draw without a probe never counts as pending, so it cannot block completion.
    /// </summary>
    private static bool HasPendingDispatch(GameDriverProbeRoundSnapshot round)
    {
        return round.SuccessfulDraws.Any(item => item.Probe is not null && !round.DispatchedHeroIds.Contains(item.HeroId, StringComparer.OrdinalIgnoreCase));
    }

    /// <summary>
    /// True once the balance covers a single entry. This check does not limit how many draws are
    /// affordable.
    /// </summary>
    private bool CanRunAnyDraw(QuavazoSnapshot snapshot, IReadOnlyList<AdventureHeroContext> availableHeroes)
    {
        return availableHeroes.Count > 0 && snapshot.PublicBalance >= _executionEngine.AdventureEntryCostPower;
    }

    /// <summary>
    /// Deep copy, including lists, draws and probes. Stored ActiveRound, LastCompletedRound and
    /// returned snapshots therefore never share mutable objects.
    /// </summary>
    private static GameDriverProbeRoundSnapshot CloneRound(GameDriverProbeRoundSnapshot source)
    {
        return new GameDriverProbeRoundSnapshot
        {
            ProbeId = source.ProbeId,
            CreatedAtUtc = source.CreatedAtUtc,
            ExpiresAtUtc = source.ExpiresAtUtc,
            IsSettled = source.IsSettled,
            SettledAtUtc = source.SettledAtUtc,
            AckConnectionId = source.AckConnectionId,
            FollowUpCompletedAtUtc = source.FollowUpCompletedAtUtc,
            Probe = CloneProbe(source.Probe),
            RoundId = source.RoundId,
            CandidateHeroIds = [.. source.CandidateHeroIds],
            IndividualHitHeroIds = [.. source.IndividualHitHeroIds],
            PublicSupplementTargetHeroId = source.PublicSupplementTargetHeroId,
            WasPublicSupplementApplied = source.WasPublicSupplementApplied,
            SettlementStatus = source.SettlementStatus,
            SettlementRequestedAtUtc = source.SettlementRequestedAtUtc,
            DispatchedHeroIds = [.. source.DispatchedHeroIds],
            SuccessfulDraws = source.SuccessfulDraws.Select(CloneDispatchProbe).ToList(),
        };
    }

    private static GameDriverRoundDispatchProbe CloneDispatchProbe(GameDriverRoundDispatchProbe source)
    {
        return new GameDriverRoundDispatchProbe
        {
            HeroId = source.HeroId,
            IsPublicSupplement = source.IsPublicSupplement,
            Probe = CloneProbe(source.Probe),
        };
    }

    /// <summary>
    /// TextArgs is copied into a new dictionary with case-insensitive keys, whatever comparer the
    /// source dictionary used.
    /// </summary>
    private static AdventureProbePayloadDto? CloneProbe(AdventureProbePayloadDto? source)
    {
        if (source is null)
        {
            return null;
        }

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
            TextArgs = new Dictionary<string, string>(source.TextArgs, StringComparer.OrdinalIgnoreCase),
        };
    }

    /// <summary>
    /// Uses the lowest bit of the seed, so an even seed counts as a hit. Over many heroes, roughly
    /// half hit.
    /// </summary>
    private static bool ShouldIndividualDrawHit(string roundId, string heroId)
    {
        return (ComputeStableSeed($"individual|{roundId}|{heroId}") & 1) == 0;
    }

    /// <summary>
    /// Gives 1 to 5 draws for a round, fixed by its id. Example: a seed of 12 gives 12 % 5 = 2,
    /// plus 1 = 3 draws. A blank id gives 1.
    /// </summary>
    internal static int ResolveStableDrawCount(string roundId)
    {
        var normalizedRoundId = NormalizeRequired(roundId);
        if (normalizedRoundId is null)
        {
            return 1;
        }

        return (ComputeStableSeed($"draw-count|{normalizedRoundId}") % 5) + 1;
    }

    /// <summary>
    /// Returns the first count ids of a reproducible shuffle of the deduplicated, sorted
    /// candidates. The "hero-order" seed prefix keeps this shuffle independent of the supplement
    /// shuffle for the same round.
    /// </summary>
    internal static IReadOnlyList<string> SelectStableHeroIds(string roundId, IEnumerable<string> candidateHeroIds, int count)
    {
        var normalizedRoundId = NormalizeRequired(roundId);
        if (normalizedRoundId is null || count <= 0)
        {
            return [];
        }

        var orderedHeroIds = candidateHeroIds
            .Select(NormalizeRequired)
            .Where(item => item is not null)
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .OrderBy(item => item, StringComparer.OrdinalIgnoreCase)
            .Select(item => item!)
            .ToList();
        if (orderedHeroIds.Count == 0)
        {
            return [];
        }

        var random = new Random(ComputeStableSeed("hero-order|" + normalizedRoundId + "|" + string.Join('|', orderedHeroIds)));
        for (var index = orderedHeroIds.Count - 1; index > 0; index--)
        {
            var swapIndex = random.Next(index + 1);
            (orderedHeroIds[index], orderedHeroIds[swapIndex]) = (orderedHeroIds[swapIndex], orderedHeroIds[index]);
        }

        // If count exceeds the number of candidates, all candidates are returned in shuffled
        // order.
        return orderedHeroIds.Take(Math.Min(count, orderedHeroIds.Count)).ToList();
    }

    /// <summary>
    /// Turns a string into a non-negative int that is the same on every call. It takes the first
    /// four bytes of its SHA-256 as an Int32 and clears the sign bit, giving 0 to int.MaxValue.
    /// </summary>
    private static int ComputeStableSeed(string value)
    {
        var hash = SHA256.HashData(Encoding.UTF8.GetBytes(value));
        return BitConverter.ToInt32(hash, 0) & int.MaxValue;
    }

    /// <summary>
    /// Produces "roundId:hero:heroId", or "public" in the middle segment when isPublicSupplement is
    /// true. Within this class it is called with false.
    /// </summary>
    private static string BuildProbeId(string roundId, string heroId, bool isPublicSupplement)
    {
        return $"{roundId}:{(isPublicSupplement ? "public" : "hero")}:{heroId}";
    }

    /// <summary>
    /// Collapses null, empty and whitespace to null and trims everything else. Most id handling
    /// here depends on this.
    /// </summary>
    private static string? NormalizeRequired(string? value)
    {
        return string.IsNullOrWhiteSpace(value) ? null : value.Trim();
    }

    /// <summary>
    /// Recognizes the runtime-missing case only by substrings of the exception message. Any other
    /// InvalidOperationException from timer registration propagates.
    /// </summary>
    private static bool IsMissingGrainRuntime(InvalidOperationException ex)
    {
        return ex.Message.Contains("outside of the Orleans creation process", StringComparison.OrdinalIgnoreCase)
            || ex.Message.Contains("no runtime was specified", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Settings resolved for one call. The interval and ack window are already clamped to at least
    /// one second.
    /// </summary>
    private sealed record RuntimeSettings(
        bool Enabled,
        TimeSpan ProbeInterval,
        int AckWindowSeconds);

    /// <summary>
    /// Result of PlanRoundTargets. PublicSupplementTargetHeroId is null when the supplement is not
    /// allowed or no hero is uncovered.
    /// </summary>
    internal sealed record RoundTargetPlan(
        IReadOnlyList<string> IndividualHitHeroIds,
        IReadOnlyList<string> UncoveredHeroIds,
        string? PublicSupplementTargetHeroId);

    /// <summary>
    /// Round holds cloned draws, while SuccessfulDraws holds the originals created by
    /// BuildPlannedRound.
    /// </summary>
    private sealed record PlannedRound(
        GameDriverProbeRoundSnapshot Round,
        List<GameDriverRoundDispatchProbe> SuccessfulDraws);
}
