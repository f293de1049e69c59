/*
 * Resolves which hero runs a session's chat or proposal stage, and manages the session grain's
 * lifecycle: state initialization on activation, the concurrency slot each run holds, stopping
 * runs, and cleanup on reset or deactivation. Chat heroes must pass a Guid check, a database
 * lookup and a provider lookup, and emergency-team candidates are tried in shuffled order until
 * one passes. Proposal stages pick a hero in a fixed order: manual override, a still-valid
 * persisted selection, an eligible requested scenario member, a deterministic random member, then
 * a system fallback. Each run registers as the single `_activeRun`, and ending, stopping or
 * disposing it releases its concurrency slot and clears pending user questions.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Orleans.Concurrency;
using System.Text.Json;
using System.Text.Json.Nodes;
using CalsaBex.Application;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.Application.LicenseClients;
using CalsaBex.ClaudeHelper;
using CalsaBex.DomainServices;
using CalsaBex.Models;
using CalsaBex.Orleans.Handlers;
using CalsaBex.Orleans.Models;
using CalsaBex.SignalR;

namespace CalsaBex.Orleans;

/// <summary>
/// Orleans grain implementation for Session actor
/// Represents one complete AI conversation
/// </summary>
internal partial class SessionGrain : Grain, ISessionGrain, IResettableGrain, IExecutorStreamMapper
{
    internal async Task<(string HeroId, AIProviderType ExecutorType)?> TryResolveExecutableChatHeroAsync(string? heroId, CancellationToken token)
    {
        // Blank or missing ids return null without logging, whereas malformed or unknown ids below
        // log a warning before returning null.
        if (string.IsNullOrWhiteSpace(heroId))
        {
            return null;
        }

        var normalizedHeroId = heroId.Trim();
        // The empty Guid is rejected along with unparsable text, so
        // "00000000-0000-0000-0000-000000000000" never reaches the database.
        if (!Guid.TryParse(normalizedHeroId, out var parsedHeroId) || parsedHeroId == Guid.Empty)
        {
            _logger.LogWarning("Chat hero id {HeroId} is invalid and cannot execute.", normalizedHeroId);
            return null;
        }

        var hero = await _serviceProvider.RunInUoWAsync<SessionGrainDbService, ResolvedChatHero?>(async dbService =>
            await dbService.TryGetExecutableChatHeroAsync(HeroId.From(parsedHeroId)));
        if (hero == null)
        {
            _logger.LogWarning("Chat hero {HeroId} no longer exists or is disabled.", normalizedHeroId);
            return null;
        }

        // A null provider is turned into an exception so that it and any lookup failure share the
        // single catch below, which logs and returns null instead of propagating.
        try
        {
            var resolved = await _serviceProvider.ResolveHeroProviderAsync(normalizedHeroId, token);
            if (resolved == null)
            {
                throw new InvalidOperationException($"Hero provider '{normalizedHeroId}' not found.");
            }
        }
        catch (Exception ex)
        {
            _logger.LogWarning(
                ex,
                "Chat hero {HeroId} cannot execute because its provider is unavailable.",
                normalizedHeroId);
            return null;
        }

        // The trimmed id is returned, so callers get the same form that was validated and looked
        // up.
        return (normalizedHeroId, hero.ExecutorType);
    }

    internal async Task<(string HeroId, AIProviderType ExecutorType, string SelectionSource)?> ResolveSpecialEmergencyTeamExecutionContextAsync(
        string? excludedHeroId,
        CancellationToken token)
    {
        var scenarioGrain = GrainFactory.GetHeroScenarioConfigurationGrain();
        var emergencyTeam = await scenarioGrain.GetSpecialEmergencyTeamAsync();
        // Candidates arrive deduplicated, without the excluded hero and in random order, so
        // repeated calls spread load across the team.
        var candidateHeroIds = EnumerateSpecialEmergencyTeamHeroIds(emergencyTeam, excludedHeroId);

        // Each candidate goes through the full executable check, and the first one that passes
        // wins; if none pass, or the team is empty, the method returns null.
        foreach (var heroId in candidateHeroIds)
        {
            var resolved = await TryResolveExecutableChatHeroAsync(heroId, token);
            if (resolved != null)
            {
                return (
                    resolved.Value.HeroId,
                    resolved.Value.ExecutorType,
                    SelectionSource: "special-emergency-team");
            }
        }

        return null;
    }

    internal static IReadOnlyList<string> EnumerateSpecialEmergencyTeamHeroIds(
        HeroSpecialEmergencyTeamDto? emergencyTeam,
        string? excludedHeroId = null,
        Random? random = null)
    {
        var heroIds = BuildSpecialEmergencyTeamCandidateHeroIds(emergencyTeam, excludedHeroId);
        // A list of zero or one ids needs no shuffle and is returned as built.
        if (heroIds.Count < 2)
        {
            return heroIds;
        }

        // Callers may pass their own Random, such as a seeded one, to get a repeatable order;
        // otherwise the shared instance is used.
        ShuffleSpecialEmergencyTeamHeroIds(heroIds, random ?? Random.Shared);
        return heroIds;
    }

    internal static List<string> BuildSpecialEmergencyTeamCandidateHeroIds(
        HeroSpecialEmergencyTeamDto? emergencyTeam,
        string? excludedHeroId = null)
    {
        var heroIds = new List<string>();
        // Case-insensitive matching means "ABC" and "abc" count as one hero, and the first
        // spelling seen is the one kept.
        var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        // A null team or a null member list yields an empty list. Example: members " A ", "a", "",
        // "B" with "b" excluded give just ["A"].
        foreach (var member in emergencyTeam?.Members ?? [])
        {
            AddSpecialEmergencyTeamHeroId(heroIds, seen, member.HeroId, excludedHeroId);
        }

        return heroIds;
    }

    /// <summary>
    /// Adds a trimmed, non-blank hero id once, leaving out the excluded hero.
    /// </summary>
    private static void AddSpecialEmergencyTeamHeroId(
        List<string> heroIds,
        HashSet<string> seen,
        string? heroId,
        string? excludedHeroId)
    {
        var normalized = heroId?.Trim();
        // The excluded id is trimmed too, so " B " still excludes "b". The seen set is only
        // updated for ids that passed the blank and exclusion checks.
        if (string.IsNullOrEmpty(normalized)
            || string.Equals(normalized, excludedHeroId?.Trim(), StringComparison.OrdinalIgnoreCase)
            || !seen.Add(normalized))
        {
            return;
        }

        heroIds.Add(normalized);
    }

    internal static void ShuffleSpecialEmergencyTeamHeroIds(IList<string> heroIds, Random random)
    {
        // Fisher–Yates shuffle: walking from the end, each slot swaps with a random slot at or
        // before it, so every order is equally likely. For three ids, index 2 swaps with
        // random.Next(3) and index 1 swaps with random.Next(2).
        for (var index = heroIds.Count - 1; index > 0; index--)
        {
            var swapIndex = random.Next(index + 1);
            (heroIds[index], heroIds[swapIndex]) = (heroIds[swapIndex], heroIds[index]);
        }
    }

    internal async Task EnsureStateInitializedAsync(CancellationToken cancellationToken = default)
    {
        var shouldWriteState = false;

        // The session id is taken from the grain's primary key the first time, so persisted state
        // always names its own grain.
        if (!_state.State.SessionId.HasUsableValue())
        {
            _state.State.SessionId = SessionId.From(this.GetPrimaryKeyString());
            shouldWriteState = true;
        }

        // When the CessionId is already set, no database call is made, and state is written only
        // if the session id was just filled in.
        if (_state.State.CessionId.HasUsableValue())
        {
            if (shouldWriteState)
            {
                await _state.WriteStateAsync(cancellationToken);
            }
            return;
        }

        var sessionId = _state.State.SessionId;
        // The database session is the source of truth for an existing CessionId and for the chat
        // hero chosen when the session was created.
        var session = await _serviceProvider.RunInUoWAsync<SessionGrainDbService, CalsaBex.DomainServices.Session?>(async s =>
            await s.EnsureSessionInitializedAsync(sessionId));

        if (session?.CessionId is { } cessionId && cessionId.HasUsableValue())
        {
            _state.State.CessionId = cessionId;
            shouldWriteState = true;
            // The chat hero is only restored when state has none yet, and only when the metadata
            // names one. A non-Guid id there makes ResolveChatHeroForCreateAsync throw, and that
            // exception escapes this method.
            if (_state.State.ChatHero is null && GetChatHeroIdFromSessionMetadata(session.Metadata) is { Length: > 0 } heroId)
            {
                var resolvedHero = await ResolveChatHeroForCreateAsync(heroId);
                if (resolvedHero is not null)
                {
                    shouldWriteState |= UpdateChatHero(resolvedHero.Summary);
                }
            }
        }
        else
        {
            // With no usable CessionId in the database, a fresh one is minted and kept only in
            // grain state.
            _state.State.CessionId = CessionId.New();
            shouldWriteState = true;
        }

        // Every change above is collected into one flag so that state is written at most once per
        // call on this path.
        if (shouldWriteState)
        {
            await _state.WriteStateAsync(cancellationToken);
        }
    }

    private async Task EnsureSessionReleasedAsync(SessionId sessionId)
    {
        // The database update and the concurrency release are in separate try blocks, so a failed
        // database write still lets the release and its report run.
        try
        {
            await _serviceProvider.RunInUoWAsync<SessionGrainDbService, bool>(async s =>
                await s.SetSessionActiveAsync(sessionId, false));

            await ReportSessionActivityAsync(sessionId);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Failed to set session inactive during cleanup for session {SessionId}", sessionId.Value);
        }

        try
        {
            SessionConcurrencyManager.DeactivateSession(sessionId);
            _logger.LogInformation("Session {SessionId} decremented active count in cleanup", sessionId.Value);
            await TryReportDailyAchievementConcurrencyAsync(sessionId);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Failed to decrement active count during cleanup for session {SessionId}", sessionId.Value);
        }
    }

    private static JsonObject ParseMetadataObject(string? metadata)
    {
        // Missing, blank, malformed, or non-object JSON such as "[1]" all give an empty object, so
        // callers can look up keys without null checks.
        if (string.IsNullOrWhiteSpace(metadata))
        {
            return new JsonObject();
        }

        try
        {
            return JsonNode.Parse(metadata) as JsonObject ?? new JsonObject();
        }
        catch (JsonException)
        {
            return new JsonObject();
        }
    }

    /// <summary>
    /// Reports session count update to GAgent for daily achievement tracking.
    /// </summary>
    private async Task TryReportDailyAchievementConcurrencyAsync(SessionId sessionId)
    {
        // Reporting failures are logged and swallowed so that cleanup and stop paths keep going.
        try
        {
            var gAgentGrain = GrainFactory.GetDailyAchievementGrain();
            await gAgentGrain.UpdateConcurrencyAsync(new DailyAchievementConcurrencyUpdateRequest
            {
                CurrentConcurrentSessions = SessionConcurrencyManager.GetActiveSessionCount(),
                OccurredAtUtc = DateTime.UtcNow,
                SourceSessionId = sessionId.Value
            });
        }
        catch (Exception ex)
        {
            _logger.LogWarning(
                ex,
                "Failed to report daily achievement concurrency update for session {SessionId}",
                sessionId.Value);
        }
    }

    private static string? GetChatHeroIdFromSessionMetadata(string? metadata)
    {
        var root = ParseMetadataObject(metadata);

        // The binding entry may be either an object holding the hero id under
        // ChatHeroIdMetadataKey or a plain scalar that is the hero id itself. Either form is
        // trimmed, and anything else yields null.
        if (root.TryGetPropertyValue(ChatBindingMetadataKey, out var bindingNode))
        {
            if (bindingNode is JsonObject bindingObject &&
                bindingObject.TryGetPropertyValue(ChatHeroIdMetadataKey, out var heroNode))
            {
                return heroNode?.GetValue<string>()?.Trim();
            }

            if (bindingNode is JsonValue scalar)
            {
                return scalar.GetValue<string>()?.Trim();
            }
        }

        return null;
    }

    internal async Task<ResolvedChatHero?> ResolveChatHeroForCreateAsync(string? heroId)
    {
        if (string.IsNullOrWhiteSpace(heroId))
        {
            return null;
        }

        var normalizedHeroId = heroId.Trim();
        // Unlike the execution check, a malformed id here is a client error and throws a 400
        // rather than returning null.
        if (!Guid.TryParse(normalizedHeroId, out var parsedHeroId) || parsedHeroId == Guid.Empty)
        {
            throw new BadHttpRequestException($"Selected hero '{normalizedHeroId}' was not found.", StatusCodes.Status400BadRequest);
        }

        return await _serviceProvider.RunInUoWAsync<SessionGrainDbService, ResolvedChatHero?>(async repo =>
            await repo.GetHeroChatHeroSummaryDtoAsync(heroId));
    }

    public override async Task OnActivateAsync(CancellationToken cancellationToken)
    {
        await base.OnActivateAsync(cancellationToken);
        // This is captured before initialization, because afterward the session id is always set,
        // and it controls whether the first-activation message is logged.
        var wasUninitialized = !_state.State.SessionId.HasUsableValue();
        await EnsureStateInitializedAsync(cancellationToken);
        if (wasUninitialized)
        {
            _logger.LogInformation("Activated SessionGrain for session {SessionId}", _state.State.SessionId.Value);
        }

        // Legacy executor fields are cleaned up after initialization so that the cleaned state
        // builds on the session and cession ids just set.
        if (SessionExecutorSelectionResolver.CleanupLegacyExecutorState(_state.State))
        {
            await _state.WriteStateAsync(cancellationToken);
        }

        // Re-register the nearest persisted scheduled-message deadline on each activation.
        await ReRegisterEarliestScheduledDueAsync();

        // The concurrency limit is applied again on each activation, so license or overclock
        // changes take effect here.
        var effectiveMaxLimit = await ResolveEffectiveConcurrencyLimitAsync();
        SessionConcurrencyManager.Initialize(effectiveMaxLimit);
        _logger.LogInformation(
            "Initialized session concurrency limit {MaxLimit} from {Source}",
            effectiveMaxLimit,
            "runtime-snapshot");

        // A zero due time runs Callback right away, then every three seconds while the grain stays
        // active.
        _timer = this.RegisterGrainTimer(
            Callback,
            TimeSpan.Zero,
            TimeSpan.FromSeconds(3));
    }

    public async Task ResetStateAsync()
    {
        // The run is interrupted before its cancellation is disposed and state is cleared, so work
        // still in flight sees the interrupt first.
        _activeRun?.Interrupt();
        DisposeActiveProcessingCancellation();
        _activeRun = null;

        await GrainResetHelper.ClearAndDeactivateAsync(_state, null, DeactivateOnIdle);
    }

    public override async Task OnDeactivateAsync(
        DeactivationReason reason,
        CancellationToken cancellationToken)
    {
        // Timer, notification scope and active run are torn down before the slot is released, so
        // nothing scheduled runs against a grain that is going away.
        _timer?.Dispose();
        _notificationRunScope?.Dispose();
        _activeRun?.Interrupt();
        DisposeActiveProcessingCancellation();

        // Ensure the session is counted as free immediately on grain deactivation.
        try
        {
            // Failures are logged and not rethrown, so base deactivation always runs.
            SessionConcurrencyManager.DeactivateSession(_state.State.SessionId);
            _logger.LogInformation("Session {SessionId} decremented active count on grain deactivation", _state.State.SessionId.Value);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Failed to decrement active count for session {SessionId} on deactivation", _state.State.SessionId.Value);
        }

        await base.OnDeactivateAsync(reason, cancellationToken);
    }

    private ActiveProcessingScope BeginActiveProcessingScope(CancellationToken token)
    {
        // The run's token source is linked to the caller's token: cancelling either one cancels
        // the run. The id is a Guid in "N" format, 32 hex digits with no hyphens.
        var run = new ActiveRun(Guid.NewGuid().ToString("N"), CancellationTokenSource.CreateLinkedTokenSource(token));
        // An existing run is only logged and then replaced, so the older run is no longer
        // reachable through _activeRun.
        if (_activeRun is not null)
        {
            _logger.LogWarning(
                "Starting a run while another active run is still registered for session {SessionId}",
                _state.State.SessionId.Value);
        }

        _activeRun = run;
        return new ActiveProcessingScope(this, run);
    }

    private void ReleaseRunSlot(ActiveRun run)
    {
        // The SlotHeld flag makes release idempotent: the first call releases the slot and clears
        // the flag, and later calls do nothing, so one run never releases twice.
        if (!run.SlotHeld)
        {
            return;
        }

        run.SlotHeld = false;
        SessionConcurrencyManager.DeactivateSession(_state.State.SessionId);
    }

    private void EndActiveRun(ActiveRun run)
    {
        ReleaseRunSlot(run);

        // Shared fields are cleared only if this run is still the current one, so a stale run
        // ending late cannot wipe a newer run's pending questions.
        if (ReferenceEquals(_activeRun, run))
        {
            _activeRun = null;
            _pendingUserQuestionIds.Clear();
        }

        run.End();
    }

    /// <summary>
    /// Detaches whatever run is current and ends it without going through ReleaseRunSlot. Pending
    /// question ids are cleared even when no run is registered.
    /// </summary>
    private void DisposeActiveProcessingCancellation()
    {
        var run = _activeRun;
        _activeRun = null;
        _pendingUserQuestionIds.Clear();

        if (run is null)
        {
            return;
        }

        run.End();
    }

    private async Task ApplyStopEffectsAsync(SessionId sessionId, ActiveRun? run)
    {
        // Processing flags are persisted with CancellationToken.None so the write is not abandoned
        // partway through a stop.
        _state.State.IsProcessing = false;
        _state.State.ProcessingStartedAt = null;
        await _state.WriteStateAsync(CancellationToken.None);

        await _serviceProvider.RunInUoWAsync<SessionGrainDbService>(async s =>
        {
            await s.SetSessionStatusAsync(sessionId, session =>
            {
                session.Cancel();
            });
        });

        await ReportSessionActivityAsync(sessionId);
        // With a known run, the slot goes through ReleaseRunSlot so that a slot already released
        // is not released again; without one, the release goes straight to the concurrency
        // manager.
        if (run is null)
        {
            SessionConcurrencyManager.DeactivateSession(sessionId);
        }
        else
        {
            ReleaseRunSlot(run);
        }
        await TryReportDailyAchievementConcurrencyAsync(sessionId);

        // MessagesCleared is zero and CancelType is "cancel-current" because only the current
        // message stops, and the queue is left in place.
        var sessionCancelled = new SessionCancelledDto
        {
            SessionId = sessionId.Value,
            Success = true,
            Message = "Current message cancelled. Queued messages will continue processing.",
            MessagesCleared = 0,
            CancelType = "cancel-current",
            Target = SignalRDtoBase.GetSessionGroupName(sessionId),
            RunId = run?.RunId
        };
        await _messageService.SendToSessionAsync(sessionId, sessionCancelled);

        // Also send SessionUpdatedDto to trigger UI refresh
        await BroadcastSessionUpdatedAsync(sessionId);
    }

    private async Task<bool> WaitForRunTerminalAsync(ActiveRun run)
    {
        try
        {
            // WaitAsync throws TimeoutException once _stopWaitTimeout passes, and the method
            // returns false. The run itself keeps going, and only this wait gives up.
            await run.Terminal.Task.WaitAsync(_stopWaitTimeout);
            return true;
        }
        catch (TimeoutException)
        {
            _logger.LogWarning(
                "Run {RunId} for session {SessionId} did not reach a terminal state within {TimeoutSeconds}s after stop",
                run.RunId,
                _state.State.SessionId.Value,
                _stopWaitTimeout.TotalSeconds);
            return false;
        }
    }

    /// <summary>
    /// Resolves the current upper limit of session concurrency.
    /// Uses the licensed limit plus any active overclock boost.
    /// </summary>
    private async Task<int> ResolveEffectiveConcurrencyLimitAsync()
    {
        var licenseInfo = await _licenseService.GetLicenseInfoAsync();
        // A missing license gives a base of 1, and a negative licensed value is clamped to 0.
        var baseLimit = Math.Max(0, licenseInfo?.MaxConcurrentSessions ?? 1);

        // Without a grain factory in the container, overclock is skipped and only the licensed
        // limit applies.
        var grainFactory = _serviceProvider.GetService<IGrainFactory>();
        if (grainFactory == null)
        {
            return baseLimit;
        }

        var overclockGrain = grainFactory.GetConcurrencyOverclockGrain();
        var overclockState = await overclockGrain.GetConcurrencyOverclockStateAsync();
        var boostAmount = overclockState.IsActive ? overclockState.BoostAmount : 0;

        // Example: a base of 4 with an active boost of 2 gives 6. A base of 2 with a boost of -3
        // would give -1, which is clamped to 0.
        return Math.Max(0, baseLimit + boostAmount);
    }

    /// <summary>
    /// Periodic execution heartbeat that traces progress until cancelled.
    /// </summary>
    private Task StartProcessingHeartbeatAsync(
        SessionId sessionId,
        PendingMessage pendingMessage,
        SessionExecutionRoute executionRoute,
        SessionExecutionHeartbeatState heartbeatState,
        Func<int> streamedChunkAccessor,
        CancellationToken cancellationToken)
    {
        // Task.Run puts the loop on the thread pool rather than the grain's scheduler. The loop
        // only reads its arguments and logs, and does not touch grain state.
        return Task.Run(async () =>
        {
            try
            {
                using var timer = new PeriodicTimer(ProcessingHeartbeatInterval);
                // WaitForNextTickAsync throws OperationCanceledException when the token is
                // cancelled, and that is how the loop normally ends.
                while (await timer.WaitForNextTickAsync(cancellationToken))
                {
                    var nowUtc = DateTimeOffset.UtcNow;
                    // Interlocked.Read gives an untorn 64-bit read of ticks that the execution
                    // path updates from another thread.
                    var lastProgressTicks = Interlocked.Read(in heartbeatState.LastProgressUtcTicks);
                    var elapsed = nowUtc - heartbeatState.StartedAtUtc;
                    // Progress ticks are read as UTC, so age is the number of seconds since the
                    // last recorded progress. Elapsed is measured from the run's start.
                    var age = nowUtc - new DateTimeOffset(lastProgressTicks, TimeSpan.Zero);

                    _logger.LogTrace(
                        "Session {SessionId} execution heartbeat: executor {ExecutorType}, association {AssociationType}, stageKey {StageKey}, mode {Mode}, heroId {HeroId}, streamedChunks {StreamedChunks}, elapsedSeconds {ElapsedSeconds}, lastProgressAgeSeconds {LastProgressAgeSeconds}",
                        sessionId.Value,
                        executionRoute.ExecutorType,
                        pendingMessage.AssociationType,
                        executionRoute.StageKeyForLog,
                        pendingMessage.Mode,
                        executionRoute.HeroId ?? "(none)",
                        streamedChunkAccessor(),
                        (int)elapsed.TotalSeconds,
                        (int)age.TotalSeconds);
                }
            }
            catch (OperationCanceledException)
            {
                // Normal cleanup path: the execution finally block owns heartbeat shutdown.
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Session {SessionId} execution heartbeat stopped unexpectedly", sessionId.Value);
            }
        });
    }

    /// <summary>
    /// Waits for heartbeat shutdown and consumes its cooperative cancellation, while
    /// surfacing unexpected exceptions through the task result.
    /// </summary>
    private static async Task AwaitHeartbeatCompletionAsync(Task heartbeatTask)
    {
        try
        {
            await heartbeatTask;
        }
        catch (OperationCanceledException)
        {
            // Expected cleanup path - heartbeat stopped because execution completed.
        }
    }

    internal async Task<StageHeroSelectionDto?> ResolveProposalStageSelectionAsync(
        ProposalStageExecutorKey stageKey,
        string? requestedHeroId)
    {
        // Reads the persisted stage selection and the scenario roster, runs the pure selection
        // core, and then only logs whether a requested hero was used.
        var sessionId = _state.State.SessionId.Value;
        var scriptKey = HeroScenarioCatalog.GetStageScriptKey(stageKey);
        var scenario = await GrainFactory.GetHeroScenarioConfigurationGrain().GetScenarioAsync(scriptKey);
        var requestedHeroOverride = await ResolveProposalManualHeroOverrideAsync(requestedHeroId);
        var resolvedSelection = ResolveProposalStageSelectionCore(
            sessionId,
            stageKey,
            scenario,
            requestedHeroOverride,
            requestedHeroId,
            TryGetExistingStageSelection(stageKey),
            DateTime.UtcNow);
        // Only explicit requests are logged. A request that resolved no override is logged as a
        // warning because the core then falls back to other sources.
        if (!string.IsNullOrWhiteSpace(requestedHeroId))
        {
            if (requestedHeroOverride != null)
            {
                _logger.LogInformation(
                    "Using requested proposal hero {HeroId} for session {SessionId}, stage {StageKey}, script {ScriptKey}.",
                    requestedHeroOverride.HeroId,
                    _state.State.SessionId.Value,
                    resolvedSelection?.StageKey ?? SessionExecutorSelectionResolver.ToStorageKey(stageKey),
                    resolvedSelection?.ScriptKey ?? scriptKey);
            }
            else
            {
                _logger.LogWarning(
                    "Requested proposal hero {HeroId} is unavailable for session {SessionId}, stage {StageKey}, script {ScriptKey}. Falling back to the persisted stage selection, deterministic random scenario member, or emergency/global fallback.",
                    requestedHeroId,
                    _state.State.SessionId.Value,
                    resolvedSelection?.StageKey ?? SessionExecutorSelectionResolver.ToStorageKey(stageKey),
                    resolvedSelection?.ScriptKey ?? scriptKey);
            }
        }

        return resolvedSelection;
    }

    internal static StageHeroSelectionDto? ResolveProposalStageSelectionCore(string sessionId, ProposalStageExecutorKey stageKey, HeroScenarioRosterDto? scenario, ProposalStageHeroOverride? requestedHeroOverride, string? requestedHeroId, StageHeroSelectionDto? existingStageSelection, DateTime nowUtc)
    {
        var scriptKey = HeroScenarioCatalog.GetStageScriptKey(stageKey);
        // A resolved manual override beats everything, including a persisted selection for the
        // same script.
        if (requestedHeroOverride != null)
        {
            return BuildStageHeroSelection(stageKey, scriptKey, scenario, requestedHeroOverride, "manual-hero", false, nowUtc);
        }

        // A persisted selection is reused before a requested scenario member is considered, so an
        // unresolved request does not replace a still-valid earlier choice.
        var reusableSelection = TryGetReusableStageSelection(scriptKey, scenario, existingStageSelection);
        if (reusableSelection != null)
        {
            return reusableSelection;
        }

        var normalizedRequestedHeroId = requestedHeroId?.Trim();
        var scenarioHero = FindScenarioMember(scenario, normalizedRequestedHeroId);
        // A requested id is used only if it belongs to the scenario and the member is eligible;
        // otherwise selection moves on.
        if (scenarioHero != null && IsEligibleScenarioMember(scenarioHero))
        {
            return BuildStageHeroSelection(stageKey, scriptKey, scenario, scenarioHero, "manual-hero", false, nowUtc);
        }

        // The random pick is keyed on session, stage and script, so the same session gets the same
        // member on each call.
        var randomScenarioHero = TrySelectDeterministicRandomScenarioMember(sessionId, stageKey, scriptKey, scenario);
        if (randomScenarioHero != null)
        {
            return BuildStageHeroSelection(stageKey, scriptKey, scenario, randomScenarioHero, "scenario-random-member", false, nowUtc);
        }

        var fallbackHero = FindSystemDefaultHero(scenario);
        if (fallbackHero != null)
        {
            // Only this fallback path marks the selection with true, and its source string comes
            // from the chosen fallback hero.
            return BuildStageHeroSelection(stageKey, scriptKey, scenario, fallbackHero, ResolveFallbackSelectionSource(fallbackHero), true, nowUtc);
        }

        // Null means no override, reusable selection, scenario member or fallback hero was found.
        return null;
    }

    private static StageHeroSelectionDto? TryGetReusableStageSelection(string scriptKey, HeroScenarioRosterDto? scenario, StageHeroSelectionDto? existingStageSelection)
    {
        // A selection is reusable only if it has a hero and was made for the same script key,
        // compared case-sensitively. Selections for another script are never reused.
        if (existingStageSelection == null
            || string.IsNullOrWhiteSpace(existingStageSelection.HeroId)
            || !string.Equals(existingStageSelection.ScriptKey, scriptKey, StringComparison.Ordinal))
        {
            return null;
        }

        // Manual selections stay as they are, with no check against the current roster.
        if (string.Equals(existingStageSelection.SelectionSource, "manual-hero", StringComparison.OrdinalIgnoreCase))
        {
            return existingStageSelection;
        }

        // Roster-based selections are kept only while their hero is still among the eligible
        // random members. Example: a member removed from the scenario makes the old selection
        // null, and a new pick follows.
        if (IsRosterBasedStageSelectionSource(existingStageSelection.SelectionSource))
        {
            var isStillEligible = GetEligibleRandomScenarioMembers(scenario)
                .Any(member => string.Equals(member.HeroId, existingStageSelection.HeroId, StringComparison.OrdinalIgnoreCase));
            return isStillEligible ? existingStageSelection : null;
        }

        if (string.Equals(existingStageSelection.SelectionSource, "system-default-hero", StringComparison.OrdinalIgnoreCase)
            || string.Equals(existingStageSelection.SelectionSource, "special-emergency-team", StringComparison.OrdinalIgnoreCase))
        {
            var fallbackHero = FindSystemDefaultHero(scenario);
            // Fallback selections survive only if the scenario would still choose the same hero
            // with the same source string. A changed default hero, or a change between system
            // default and emergency team, forces a new selection.
            if (!string.Equals(fallbackHero?.HeroId, existingStageSelection.HeroId, StringComparison.OrdinalIgnoreCase)
                || !string.Equals(fallbackHero == null ? null : ResolveFallbackSelectionSource(fallbackHero), existingStageSelection.SelectionSource, StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }

            return existingStageSelection;
        }

        // Any other selection source is never reused.
        return null;
    }
}
