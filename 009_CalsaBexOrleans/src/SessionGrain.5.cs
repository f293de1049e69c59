using System.Runtime.CompilerServices;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using TallaTia.Libs.Core.Audits.Services;
using Orleans.Runtime;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.ClaudeHelper;
using CalsaBex.DomainServices;
using CalsaBex.Models;
using Orleans;
using DomainModels = CalsaBex.Models;

namespace CalsaBex.Orleans;

internal partial class SessionGrain : Grain, ISessionGrain, IResettableGrain, IExecutorStreamMapper
{
    private static StageHeroSelectionDto BuildStageHeroSelection(
        ProposalStageExecutorKey stageKey,
        string scriptKey,
        HeroScenarioRosterDto scenario,
        ProposalStageHeroOverride hero,
        string selectionSource,
        bool usedFallback,
        DateTime nowUtc)
    {
        // ScenarioName falls back to the script key when no scenario is supplied. hero itself must
        // not be null.
        return new StageHeroSelectionDto
        {
            StageKey = SessionExecutorSelectionResolver.ToStorageKey(stageKey),
            ScriptKey = scriptKey,
            ScenarioName = scenario?.DisplayName ?? scriptKey,
            HeroId = hero.HeroId,
            HeroName = hero.HeroName,
            HeroIcon = hero.HeroIcon,
            ExecutorType = hero.ExecutorType,
            UsedFallback = usedFallback,
            SelectionSource = selectionSource,
            SelectedAt = nowUtc
        };
    }

    private static StageHeroSelectionDto BuildStageHeroSelection(
        ProposalStageExecutorKey stageKey,
        string scriptKey,
        HeroScenarioRosterDto scenario,
        HeroScenarioMemberDto member,
        string selectionSource,
        bool usedFallback,
        DateTime nowUtc)
    {
        return new StageHeroSelectionDto
        {
            StageKey = SessionExecutorSelectionResolver.ToStorageKey(stageKey),
            ScriptKey = scriptKey,
            ScenarioName = scenario?.DisplayName ?? scriptKey,
            HeroId = member.HeroId,
            HeroName = member.Name,
            HeroIcon = member.Icon,
            ExecutorType = member.ExecutorType,
            UsedFallback = usedFallback,
            SelectionSource = selectionSource,
            SelectedAt = nowUtc
        };
    }

    private StageHeroSelectionDto? TryGetExistingStageSelection(ProposalStageExecutorKey stageKey)
    {
        return _state.State.StageHeroSelectionMapByStageKey.TryGetValue(stageKey, out var existingSelection)
            ? existingSelection
            : null;
    }

    /// <summary>
    /// These two sources mark selections drawn from the scenario roster. Comparison ignores case.
    /// </summary>
    private static bool IsRosterBasedStageSelectionSource(string? selectionSource)
    {
        return string.Equals(selectionSource, "scenario-random-member", StringComparison.OrdinalIgnoreCase)
               || string.Equals(selectionSource, "scenario-captain", StringComparison.OrdinalIgnoreCase);
    }

    private static HeroScenarioMemberDto? FindSystemDefaultHero(HeroScenarioRosterDto? scenario)
    {
        if (scenario is null)
        {
            return null;
        }

        // Only a default member that is also eligible counts. A disabled or missing default yields
        // null rather than the next default-flagged member's neighbour.
        return scenario.Members
            .Where(member => member.IsDefault)
            .FirstOrDefault(IsEligibleScenarioMember);
    }

    /// <summary>
    /// Any fallback source other than "special-emergency-team" is reported as
    /// "system-default-hero".
    /// </summary>
    private static string ResolveFallbackSelectionSource(HeroScenarioMemberDto member)
    {
        return string.Equals(member.FallbackSource, "special-emergency-team", StringComparison.OrdinalIgnoreCase)
            ? "special-emergency-team"
            : "system-default-hero";
    }

    private static HeroScenarioMemberDto? FindScenarioMember(
        HeroScenarioRosterDto? scenario,
        string? heroId)
    {
        if (scenario is null || string.IsNullOrWhiteSpace(heroId))
        {
            return null;
        }

        return scenario.Members.FirstOrDefault(member =>
            string.Equals(member.HeroId, heroId, StringComparison.OrdinalIgnoreCase));
    }

    private static bool IsEligibleScenarioMember(HeroScenarioMemberDto? member)
    {
        return member is not null
               && !string.IsNullOrWhiteSpace(member.HeroId)
               && member.IsEnabled
               && !member.IsMissing;
    }

    private static IReadOnlyList<HeroScenarioMemberDto> GetEligibleRandomScenarioMembers(HeroScenarioRosterDto? scenario)
    {
        if (scenario is null)
        {
            return Array.Empty<HeroScenarioMemberDto>();
        }

        // Default members are excluded because they serve as the fallback pick. Sorting by
        // normalized id fixes candidate order, so the hash index maps to the same member however
        // the roster was stored.
        return scenario.Members
            .Where(member => !member.IsDefault && IsEligibleScenarioMember(member))
            .OrderBy(member => NormalizeDeterministicSeedToken(member.HeroId))
            .ToList();
    }

    /// <summary>
    /// Returns null when no eligible non-default member exists, so the caller can fall back.
    /// Otherwise it always returns the same member for the same session, stage, script and roster.
    /// </summary>
    private static HeroScenarioMemberDto? TrySelectDeterministicRandomScenarioMember(
        string? sessionId,
        ProposalStageExecutorKey stageKey,
        string scriptKey,
        HeroScenarioRosterDto? scenario)
    {
        var candidates = GetEligibleRandomScenarioMembers(scenario);
        if (candidates.Count == 0)
        {
            return null;
        }

        var seedMaterial = BuildProposalStageDeterministicSeed(
            sessionId,
            stageKey,
            scriptKey,
            candidates.Select(candidate => candidate.HeroId));
        var selectionIndex = ComputeDeterministicSelectionIndex(seedMaterial, candidates.Count);
        return candidates[selectionIndex];
    }

    /// <summary>
    /// The seed joins session, stage storage key, script key and the sorted, normalized candidate
    /// ids with "|". For example, "s1|stagekey|script|a|b". Any change to the roster changes the
    /// seed and can move the pick, while an unchanged roster always repeats it.
    /// </summary>
    internal static string BuildProposalStageDeterministicSeed(
        string? sessionId,
        ProposalStageExecutorKey stageKey,
        string? scriptKey,
        IEnumerable<string?> candidateHeroIds)
    {
        // Blank hero ids are dropped here so they cannot shift the seed. Candidates reaching this
        // point already passed the eligibility check, which rejects blank ids.
        var normalizedCandidateHeroIds = candidateHeroIds
            .Select(NormalizeDeterministicSeedToken)
            .Where(heroId => !string.IsNullOrWhiteSpace(heroId));

        var segments = new[]
        {
            NormalizeDeterministicSeedToken(sessionId),
            NormalizeDeterministicSeedToken(SessionExecutorSelectionResolver.ToStorageKey(stageKey)),
            NormalizeDeterministicSeedToken(scriptKey),
            string.Join("|", normalizedCandidateHeroIds)
        };

        return string.Join("|", segments);
    }

    internal static int ComputeDeterministicSelectionIndex(
        string seedMaterial,
        int candidateCount)
    {
        // A zero count would divide by zero in the modulo below, so it is rejected up front.
        // Callers return early on an empty candidate list.
        if (candidateCount <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(candidateCount), candidateCount, null);
        }

        // FNV-1a 32-bit: XOR each UTF-16 char into the hash, then multiply by the prime with
        // unchecked uint wraparound. The same seed string always yields the same index across
        // processes, unlike string.GetHashCode, which is randomized per process.
        const uint fnvOffsetBasis = 2166136261;
        const uint fnvPrime = 16777619;

        var hash = fnvOffsetBasis;
        foreach (var character in seedMaterial ?? string.Empty)
        {
            hash ^= character;
            hash *= fnvPrime;
        }

        // Modulo on the unsigned hash keeps the result in [0, candidateCount). For example, hash
        // 10 with 3 candidates gives index 1. Casting before the modulo avoids a negative index.
        return (int)(hash % (uint)candidateCount);
    }

    /// <summary>
    /// Trim and invariant lowercasing make ids differing only in case or surrounding spaces hash
    /// alike, matching the OrdinalIgnoreCase lookups elsewhere. A null value becomes empty, never
    /// an exception.
    /// </summary>
    private static string NormalizeDeterministicSeedToken(string? value)
    {
        return value?.Trim().ToLowerInvariant() ?? string.Empty;
    }

    /// <summary>
    /// Returns null for blank input, a non-GUID string, the empty GUID, or an unknown hero. A
    /// lookup is only made for a well-formed, non-empty GUID.
    /// </summary>
    private async Task<ProposalStageHeroOverride?> ResolveProposalManualHeroOverrideAsync(string? heroId)
    {
        if (string.IsNullOrWhiteSpace(heroId))
        {
            return null;
        }

        var requestedHeroId = heroId.Trim();
        if (!Guid.TryParse(requestedHeroId, out var parsedHeroId) || parsedHeroId == Guid.Empty)
        {
            return null;
        }

        var hero = await _serviceProvider.RunInUoWAsync(async (SessionGrainDbService repo) => await repo.GetHeroChatHeroSummaryDtoAsync(requestedHeroId));

        if (hero == null)
        {
            return null;
        }

        return new ProposalStageHeroOverride(
            hero.HeroId,
            hero.Summary.Name,
            hero.Summary.Icon,
            hero.ExecutorType);
    }

    /// <summary>
    /// Every failure is caught and logged as a warning, so activity reporting never breaks the
    /// caller's message flow. If the session cannot be read, nothing is reported.
    /// </summary>
    private async Task ReportSessionActivityAsync(DomainModels.SessionId sessionId)
    {
        try
        {
            DomainServices.Session? session = null;
            try
            {
                session = await _serviceProvider.RunInUoWAsync((SessionGrainDbService s) => s.SessionGrainGetAsync(sessionId));
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Could not read session for activity report {SessionId}", sessionId.Value);
            }

            if (session is null)
                return;

            var isActive = DomainModels.SessionRuntimeState.IsActiveForSummary(session);
            // The run start time is only sent while the session counts as active. An inactive
            // session reports null.
            var startedAt = isActive ? _runStartedAt : null;
            var pendingMessageCount = 0;

            // A failing bucket read still lets the report go out, with a pending count of 0.
            try
            {
                var bucket = GrainFactory.GetMessageBucketGrain(sessionId);
                pendingMessageCount = (await bucket.GetStatusAsync()).PendingEventCount;
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Could not read message-bucket pending count for {SessionId}", sessionId.Value);
            }

            var aggregate = GrainFactory.GetSessionActivityAggregateGrain();
            var report = SessionActivityReport.Create(
                sessionId,
                session.IsActive,
                session.Status,
                pendingMessageCount,
                DateTime.UtcNow,
                startedAt);

            await aggregate.ReportSessionAsync(report);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Failed to report session activity for {SessionId}", sessionId.Value);
        }
    }

    /// <summary>
    /// Failures are swallowed and logged so a reporting problem never masks the original session
    /// failure.
    /// </summary>
    private async Task ReportSessionFailureAsync(DomainModels.SessionId sessionId)
    {
        try
        {
            var aggregate = GrainFactory.GetSessionActivityAggregateGrain();
            await aggregate.ReportFailureAsync(sessionId, DateTime.UtcNow);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Failed to report session failure for {SessionId}", sessionId.Value);
        }
    }

    IAsyncEnumerable<DomainServices.SessionMessage> IExecutorStreamMapper.MapExecutorStreamAsync(
        IAsyncEnumerable<ExecutorStreamEnvelope> responseStream,
        DomainModels.MessageHeroSnapshotDto? heroSnapshot,
        CancellationToken token)
        => MapExecutorStreamAsync(responseStream, heroSnapshot, token);

    IAsyncEnumerable<DomainServices.SessionMessage> IExecutorStreamMapper.MapClaudeResponsesAsync(
        IAsyncEnumerable<ClaudeCodeResponse> responseStream,
        DomainModels.MessageHeroSnapshotDto? heroSnapshot,
        CancellationToken token)
        => MapClaudeResponsesAsync(responseStream, heroSnapshot, null, token);

    IAsyncEnumerable<DomainServices.SessionMessage> IExecutorStreamMapper.MapExecutorResponsesAsync(
        IAsyncEnumerable<ExecutorResponse> responseStream,
        string providerName,
        string modelName,
        string debugPlatform,
        DomainModels.MessageHeroSnapshotDto? heroSnapshot,
        CancellationToken token)
        => MapExecutorResponsesAsync(responseStream, providerName, modelName, debugPlatform, heroSnapshot, null, token);

    internal async IAsyncEnumerable<DomainServices.SessionMessage> MapClaudeResponsesAsync(
        IAsyncEnumerable<ClaudeCodeResponse> responseStream,
        DomainModels.MessageHeroSnapshotDto? heroSnapshot = null,
        string? executionMessageId = null,
        [EnumeratorCancellation] CancellationToken token = default)
    {
        await foreach (var response in responseStream.WithCancellation(token))
        {
            var mapped = MapClaudeResponseToSessionMessage(
                response,
                DomainModels.SessionId.From(response.GetSessionId()),
                heroSnapshot: heroSnapshot);
            // Metadata is applied before the null check. The helper itself ignores null messages.
            ApplyExecutionCorrelationMetadata(mapped, executionMessageId);
            if (mapped is not null)
            {
                yield return mapped;
            }
        }
    }

    internal async IAsyncEnumerable<DomainServices.SessionMessage> MapExecutorResponsesAsync(
        IAsyncEnumerable<ExecutorResponse> responseStream,
        string providerName = "codex",
        string modelName = "codex-cli",
        string debugPlatform = "openai",
        DomainModels.MessageHeroSnapshotDto? heroSnapshot = null,
        string? executionMessageId = null,
        [EnumeratorCancellation] CancellationToken token = default)
    {
        await foreach (var mapped in MapExecutorResponsesCoreAsync(
                           responseStream,
                           providerName,
                           modelName,
                           debugPlatform,
                           heroSnapshot,
                           executionMessageId,
                           token))
        {
            yield return mapped;
        }
    }

    internal async IAsyncEnumerable<DomainServices.SessionMessage> MapExecutorStreamAsync(
        IAsyncEnumerable<ExecutorStreamEnvelope> responseStream,
        DomainModels.MessageHeroSnapshotDto? heroSnapshot = null,
        [EnumeratorCancellation] CancellationToken token = default)
    {
        // State is kept per stream: aggregator, dedup keys, tool window tracker and the text-seen
        // flag must not leak between streams. The provider, model and platform track the latest
        // envelope so the final flush uses the last values seen.
        var aggregator = new ExecutorStreamingResponseAggregator();
        var emittedToolEventKeys = new HashSet<string>(StringComparer.Ordinal);
        var toolWindowTracker = new ExecutorToolWindowTracker();
        var sawTextDeltaInCurrentTurn = false;
        var lastProvider = "codex";
        var lastModel = "codex-cli";
        var lastDebugPlatform = lastProvider;

        await foreach (var envelope in responseStream.WithCancellation(token))
        {
            var response = envelope.Response;
            lastProvider = response.Provider;
            lastModel = response.Model;
            lastDebugPlatform = envelope.DebugPlatform;

            // The flag records whether text streamed in the current turn. A terminal result or a
            // successful non-turn-result completion starts a new turn. The flag is later used to
            // decide whether an empty completion counts as an error.
            if (response.Type == ExecutorResponseType.Text)
            {
                sawTextDeltaInCurrentTurn = true;
            }
            else if (response.Type == ExecutorResponseType.Completion)
            {
                if (IsTerminalResult(response))
                {
                    sawTextDeltaInCurrentTurn = false;
                }
            }
            else if (response.Type == ExecutorResponseType.Completion
                     && response.LifecycleRole != ExecutorLifecycleRole.TurnResult
                     && response.Success != false)
            {
                sawTextDeltaInCurrentTurn = false;
            }

            // A completed tool result with no output, for a tool the aggregator already holds as
            // completed, would only repeat that result, so it is skipped before aggregation.
            if (response.Type == ExecutorResponseType.ToolResult &&
                response.LifecycleStatus == ExecutorToolLifecycleStatus.Completed &&
                string.IsNullOrWhiteSpace(response.OutputText) &&
                aggregator.TryGetSnapshot(response.ToolId, out var snapshot) &&
                snapshot.Completed)
            {
                continue;
            }

            // The aggregator may absorb a partial response and return null. Nothing is emitted
            // until it yields a complete response.
            var aggregatedResponse = aggregator.Apply(response);
            if (aggregatedResponse is null)
            {
                continue;
            }

            // The tracker is switched to the response's parent tool before boundaries are
            // observed. Text deltas are not boundaries.
            toolWindowTracker = toolWindowTracker.ForSource(aggregatedResponse.ParentToolUseId);
            if (aggregatedResponse.Type != ExecutorResponseType.Text)
            {
                toolWindowTracker.ObserveBoundary(aggregatedResponse);
            }

            // Pending aggregated tool messages are flushed before the current response's messages
            // so they keep stream order.
            await foreach (var pending in FlushPendingExecutorMessagesAsync(
                               aggregator,
                               lastProvider,
                               lastModel,
                               lastDebugPlatform,
                               envelope.HeroSnapshot ?? heroSnapshot,
                               envelope.ExecutionMessageId,
                               toolWindowTracker))
            {
                yield return pending;
            }

            await foreach (var mapped in MapExecutorResponseBatchAsync(
                               aggregatedResponse,
                               lastProvider,
                               lastModel,
                               lastDebugPlatform,
                               envelope.HeroSnapshot ?? heroSnapshot,
                               envelope.ExecutionMessageId,
                               aggregator,
                               emittedToolEventKeys,
                               toolWindowTracker))
            {
                var sessionMessage = await ProcessExecutorResponseAsync(
                    mapped,
                    sawTextDeltaInCurrentTurn,
                    lastProvider,
                    lastModel,
                    lastDebugPlatform,
                    envelope.HeroSnapshot ?? heroSnapshot,
                    envelope.ExecutionMessageId,
                    toolWindowTracker);
                if (sessionMessage is not null)
                {
                    yield return sessionMessage;
                }
            }
        }

        // After the stream ends, any tool calls still held by the aggregator are emitted. No
        // envelope exists here, so no hero snapshot or execution id is attached.
        await foreach (var pending in FlushPendingExecutorMessagesAsync(
                           aggregator,
                           lastProvider,
                           lastModel,
                           lastDebugPlatform,
                           heroSnapshot: null,
                           executionMessageId: null,
                           toolWindowTracker))
        {
            yield return pending;
        }
    }

    /// <summary>
    /// Same pipeline as the envelope mapper, but provider, model, platform, hero and execution id
    /// are fixed for the whole stream and also used for the final flush.
    /// </summary>
    private async IAsyncEnumerable<DomainServices.SessionMessage> MapExecutorResponsesCoreAsync(
        IAsyncEnumerable<ExecutorResponse> responseStream,
        string providerName,
        string modelName,
        string debugPlatform,
        DomainModels.MessageHeroSnapshotDto? heroSnapshot,
        string? executionMessageId,
        [EnumeratorCancellation] CancellationToken token)
    {
        var aggregator = new ExecutorStreamingResponseAggregator();
        var emittedToolEventKeys = new HashSet<string>(StringComparer.Ordinal);
        var toolWindowTracker = new ExecutorToolWindowTracker();
        var sawTextDeltaInCurrentTurn = false;

        await foreach (var response in responseStream.WithCancellation(token))
        {
            if (response.Type == ExecutorResponseType.Text)
            {
                sawTextDeltaInCurrentTurn = true;
            }
            else if (response.Type == ExecutorResponseType.Completion && IsTerminalResult(response))
            {
                sawTextDeltaInCurrentTurn = false;
            }
            else if (response.Type == ExecutorResponseType.Completion
                     && response.LifecycleRole != ExecutorLifecycleRole.TurnResult
                     && response.Success != false)
            {
                sawTextDeltaInCurrentTurn = false;
            }

            if (response.Type == ExecutorResponseType.ToolResult &&
                response.LifecycleStatus == ExecutorToolLifecycleStatus.Completed &&
                string.IsNullOrWhiteSpace(response.OutputText) &&
                aggregator.TryGetSnapshot(response.ToolId, out var snapshot) &&
                snapshot.Completed)
            {
                continue;
            }

            var aggregatedResponse = aggregator.Apply(response);
            if (aggregatedResponse is null)
            {
                continue;
            }

            toolWindowTracker = toolWindowTracker.ForSource(aggregatedResponse.ParentToolUseId);
            if (aggregatedResponse.Type != ExecutorResponseType.Text)
            {
                toolWindowTracker.ObserveBoundary(aggregatedResponse);
            }

            await foreach (var pending in FlushPendingExecutorMessagesAsync(
                               aggregator,
                               providerName,
                               modelName,
                               debugPlatform,
                               heroSnapshot,
                               executionMessageId,
                               toolWindowTracker))
            {
                yield return pending;
            }

            await foreach (var mapped in MapExecutorResponseBatchAsync(
                               aggregatedResponse,
                               providerName,
                               modelName,
                               debugPlatform,
                               heroSnapshot,
                               executionMessageId,
                               aggregator,
                               emittedToolEventKeys,
                               toolWindowTracker))
            {
                var sessionMessage = await ProcessExecutorResponseAsync(
                    mapped,
                    sawTextDeltaInCurrentTurn,
                    providerName,
                    modelName,
                    debugPlatform,
                    heroSnapshot,
                    executionMessageId,
                    toolWindowTracker);
                if (sessionMessage is not null)
                {
                    yield return sessionMessage;
                }
            }
        }

        await foreach (var pending in FlushPendingExecutorMessagesAsync(
                           aggregator,
                           providerName,
                           modelName,
                           debugPlatform,
                           heroSnapshot,
                           executionMessageId,
                           toolWindowTracker))
        {
            yield return pending;
        }
    }

    private async IAsyncEnumerable<DomainServices.SessionMessage> MapExecutorResponseBatchAsync(
        ExecutorResponse response,
        string providerName,
        string modelName,
        string debugPlatform,
        DomainModels.MessageHeroSnapshotDto? heroSnapshot,
        string? executionMessageId,
        ExecutorStreamingResponseAggregator aggregator,
        HashSet<string> emittedToolEventKeys,
        ExecutorToolWindowTracker toolWindowTracker)
    {
        // A tool timeline event, when one is built, is emitted at most once per session, type,
        // tool id and tool name key. Duplicates from repeated lifecycle events are dropped.
        var toolTimelineEvent = await _serviceProvider.RunInUoWAsync((SessionGrainDbService repo) => repo.BuildExecutorToolTimelineEventAsync(response));
        var normalizedEvent = ExecutorToolEventNormalizer.NormalizeExecutorResponse(response);
        if (toolTimelineEvent is not null)
        {
            var timelineMessage = MapExecutorToolTimelineEventToSessionMessage(
                toolTimelineEvent,
                DomainModels.SessionId.From(normalizedEvent.SessionId ?? response.SessionId ?? string.Empty),
                providerName,
                modelName,
                response.EventTimestampUtc);
            ApplyExecutionCorrelationMetadata(timelineMessage, executionMessageId);
            if (timelineMessage is not null &&
                emittedToolEventKeys.Add(BuildToolEventDedupKey(
                    normalizedEvent.SessionId,
                    normalizedEvent.Type,
                    normalizedEvent.ToolId,
                    normalizedEvent.ToolName)))
            {
                // For user-question state changes from a worker or hero, the sender info names the
                // provider. This only happens when sender id and provider are present.
                if (IsUserQuestionStateChange(response) &&
                    timelineMessage.MessageRole is MessageRole.Worker or MessageRole.Hero &&
                    !string.IsNullOrWhiteSpace(timelineMessage.SenderId) &&
                    !string.IsNullOrWhiteSpace(providerName))
                {
                    timelineMessage.SenderInfo = new Dictionary<string, object?>
                    {
                        ["type"] = timelineMessage.MessageRole == MessageRole.Hero ? "hero" : "worker",
                        ["id"] = timelineMessage.SenderId,
                        ["name"] = providerName
                    };
                }

                yield return timelineMessage;
            }
        }

        {
            // If the event converts to Claude-style events, those are emitted and the generic
            // wrapper is skipped. The text-seen flag is passed as false here.
            var claudeRepresentations = normalizedEvent.TryToClaudeEvents();
            if (claudeRepresentations.Count > 0)
            {
                foreach (var claudeResponse in claudeRepresentations)
                {
                    var mapped = MapClaudeResponseToSessionMessage(
                        claudeResponse,
                        DomainModels.SessionId.From(claudeResponse.GetSessionId()),
                        executionMessageId: executionMessageId,
                        heroSnapshot: heroSnapshot,
                        sawTextDeltaInCurrentTurn: false,
                        toolWindowTracker: toolWindowTracker);
                    yield return mapped;
                }

                yield break;
            }
        }

        var wrappedMessage = MapExecutorResponseToSessionMessage(
            response,
            DomainModels.SessionId.From(response.SessionId ?? string.Empty),
            providerName,
            modelName,
            toolWindowTracker,
            executionMessageId);
        // Tool use and tool result wrappers are withheld because tool activity is shown through
        // the timeline messages above.
        if (wrappedMessage is not null && response.Type != ExecutorResponseType.ToolCall && response.Type != ExecutorResponseType.ToolResult)
        {
            yield return wrappedMessage;
        }
    }

    private async IAsyncEnumerable<DomainServices.SessionMessage> FlushPendingExecutorMessagesAsync(
        ExecutorStreamingResponseAggregator aggregator,
        string providerName,
        string modelName,
        string debugPlatform,
        DomainModels.MessageHeroSnapshotDto? heroSnapshot,
        string? executionMessageId,
        ExecutorToolWindowTracker toolWindowTracker)
    {
        foreach (var pending in aggregator.FlushPending())
        {
            // A pending ToolUse becomes a started event. Anything else becomes a completed tool
            // result, carrying output text instead of input JSON. Missing input defaults to "{}".
            var lifecycleStatus = pending.Type == ExecutorResponseType.ToolCall
                ? ExecutorToolLifecycleStatus.Running
                : ExecutorToolLifecycleStatus.Completed;

            var timelineEvent = await _serviceProvider.RunInUoWAsync((SessionGrainDbService repo) => repo.BuildExecutorToolTimelineEventAsync(new ExecutorResponse
            {
                Type = pending.Type == ExecutorResponseType.ToolCall ? ExecutorResponseType.ToolCall : ExecutorResponseType.ToolResult,
                Provider = providerName,
                Model = modelName,
                SessionId = pending.SessionId,
                Content = pending.Type == ExecutorResponseType.ToolCall ? pending.InputJson ?? "{}" : pending.OutputText,
                ToolId = pending.ToolId,
                ToolName = pending.ToolName,
                LifecycleStatus = lifecycleStatus
            }));

            if (timelineEvent is null)
            {
                continue;
            }

            var mapped = MapExecutorToolTimelineEventToSessionMessage(
                timelineEvent,
                DomainModels.SessionId.From(pending.SessionId),
                providerName,
                modelName,
                eventTimestampUtc: null);
            ApplyExecutionCorrelationMetadata(mapped, executionMessageId);
            if (mapped is not null)
            {
                yield return mapped;
            }
        }
    }

    private async Task<DomainServices.SessionMessage?> ProcessExecutorResponseAsync(
        ExecutorResponse response,
        bool sawTextDeltaInCurrentTurn,
        string providerName,
        string modelName,
        string debugPlatform,
        DomainModels.MessageHeroSnapshotDto? heroSnapshot,
        string? executionMessageId,
        ExecutorToolWindowTracker toolWindowTracker)
    {
        var sessionMessage = MapExecutorResponseToSessionMessage(
            response,
            DomainModels.SessionId.From(response.SessionId ?? string.Empty),
            providerName,
            modelName,
            toolWindowTracker,
            executionMessageId,
            sawTextDeltaInCurrentTurn);

        if (sessionMessage is null)
        {
            return null;
        }

        // The message is persisted and emitted through the audit pipeline. On a store or emit
        // failure, the error is logged and the pipeline's result value is returned rather than
        // rethrown.
        var persistedMessage = await AuditStreamMessage<DomainServices.SessionMessage, DomainServices.SessionMessage>.SaveAndEmitAsync(
            messageId: sessionMessage.MessageId,
            role: sessionMessage.MessageRole,
            processException: (exc, _, _, monitorResult, result) =>
            {
                _logger.LogError(exc, "Failed to store or emit executor message");
                return ValueTask.FromResult(result);
            },
            pipelineUsage: (manager) =>
            {
                manager.Add("ExecutorLogFull", response.Content);
            },
            processLogic: async manager =>
            {
                var writeToolWindowMessage = await _serviceProvider.RunInUoWAsync(
                    async (SessionGrainDbService repo) => await repo.GetWriteToolWindowMessageAsync());
                var existingMessages = await _serviceProvider.RunInUoWAsync(
                    async (SessionGrainDbService repo) => await repo.GetMessageContentByMessageIdsAsync([sessionMessage.MessageId]));
                // An existing stored message with the same id is merged only when writing the tool
                // window message is enabled. Otherwise the new message replaces it.
                var existingMessageIndex = existingMessages.FindIndex(x => x.Id == sessionMessage.MessageId);
                var storedMessage = existingMessageIndex >= 0 && writeToolWindowMessage
                    ? MergeExecutorSessionMessage(existingMessages[existingMessageIndex], sessionMessage)
                    : sessionMessage;

                // The sender id is filled from the hero snapshot only when it is blank. Sender
                // info, by contrast, is always overwritten when a snapshot exists.
                if (heroSnapshot != null && string.IsNullOrWhiteSpace(storedMessage.SenderId))
                {
                    storedMessage.SenderId = heroSnapshot.GetEffectiveExecutorHeroId()
                                             ?? heroSnapshot.HeroId
                                             ?? string.Empty;
                }

                if (heroSnapshot != null)
                {
                    storedMessage.SenderInfo = BuildHeroSenderInfo(heroSnapshot);
                }

                if (IsExecutionUpdateResponse(response))
                {
                    // A result ends the run, so the start time is cleared before activity is
                    // reported.
                    if (response.Type == ExecutorResponseType.Completion)
                    {
                        _runStartedAt = null;
                    }

                    // Execution updates that are not persisted still refresh activity. They return
                    // false so the pipeline treats them as not stored.
                    if (!ShouldPersistExecutorMessage(response))
                    {
                        await ReportSessionActivityAsync(DomainModels.SessionId.From(storedMessage.SessionId));
                        manager.UsageEntities.TryAdd(nameof(DomainServices.SessionMessage), storedMessage);
                        manager.UsageEntities.TryAdd("messageId", sessionMessage.MessageId.ToString());
                        manager.UsageEntities.TryAdd("role", sessionMessage.MessageRole.ToString());
                        return false;
                    }

                    var storedSessionId = await _serviceProvider.RunInUoWAsync(async (SessionGrainDbService repo) => await repo.StartSessionMessageStore(storedMessage));
                    // Answered or cancelled questions change session state, so activity is
                    // reported after storing.
                    if (IsUserQuestionStateChange(response))
                    {
                        await ReportSessionActivityAsync(DomainModels.SessionId.From(storedMessage.SessionId));
                    }
                    manager.UsageEntities.TryAdd(nameof(DomainServices.SessionMessage), storedMessage);
                    manager.UsageEntities.TryAdd("messageId", sessionMessage.MessageId.ToString());
                    manager.UsageEntities.TryAdd("role", sessionMessage.MessageRole.ToString());
                    return true;
                }

                var storedSessionId2 = await _serviceProvider.RunInUoWAsync(async (SessionGrainDbService repo) => await repo.StartSessionMessageStore(storedMessage));
                manager.UsageEntities.TryAdd(nameof(DomainServices.SessionMessage), storedMessage);
                manager.UsageEntities.TryAdd("messageId", sessionMessage.MessageId.ToString());
                manager.UsageEntities.TryAdd("role", sessionMessage.MessageRole.ToString());
                return true;
            },
            onReturnLogic: manager => ValueTask.FromResult(sessionMessage));

        return persistedMessage;
    }

    /// <summary>
    /// Maps raw executor response to standard SessionMessage format.
    /// </summary>
    internal static DomainServices.SessionMessage? MapExecutorResponseToSessionMessage(
        ExecutorResponse response,
        DomainModels.SessionId sessionId,
        string providerName = "codex",
        string modelName = "codex-cli",
        ExecutorToolWindowTracker? toolWindowTracker = null,
        string? executionMessageId = null,
        bool sawTextDeltaInCurrentTurn = false)
    {
        // The tracker is scoped to the parent tool. Tool results are excluded from boundary
        // observation so they do not close their own window before being built.
        toolWindowTracker = toolWindowTracker?.ForSource(response.ParentToolUseId);
        if (response.Type != ExecutorResponseType.ToolResult)
        {
            toolWindowTracker?.ObserveBoundary(response);
        }

        // Text, result and reasoning responses with empty content produce no message. A tool
        // result still "in progress" is built as a tool use. Error responses are always marked as
        // errors. Questions need at least one item.
        var message = response.Type switch
        {
            ExecutorResponseType.Text when !string.IsNullOrEmpty(response.Content) =>
                BuildExecutorTextMessage(sessionId, response, providerName, modelName),
            ExecutorResponseType.Completion when !string.IsNullOrEmpty(response.Content) =>
                BuildExecutorStatusMessage(sessionId, response, providerName, modelName),
            ExecutorResponseType.Reasoning when !string.IsNullOrEmpty(response.Content) =>
                BuildExecutorThinkingMessage(sessionId, response, providerName, modelName),
            ExecutorResponseType.ToolResult =>
                response.LifecycleStatus switch
                {
                    ExecutorToolLifecycleStatus.Completed or ExecutorToolLifecycleStatus.Failed =>
                        BuildExecutorToolResultMessage(sessionId, response, providerName, modelName, toolWindowTracker),
                    _ => BuildExecutorToolUseMessage(sessionId, response, providerName, modelName, toolWindowTracker)
                },
            ExecutorResponseType.Completion =>
                BuildExecutorResultMessage(sessionId, response, ShouldTreatEmptyCompletionAsError(response, sawTextDeltaInCurrentTurn), providerName, modelName),
            ExecutorResponseType.Error =>
                BuildExecutorResultMessage(sessionId, response, true, providerName, modelName),
            ExecutorResponseType.Question when response.UserQuestion is { Questions.Count: > 0 } =>
                BuildExecutorQuestionMessage(sessionId, response, providerName, modelName),
            _ => null
        };

        ApplyExecutionCorrelationMetadata(message, executionMessageId);

        if (message is not null && !string.IsNullOrWhiteSpace(response.ParentToolUseId))
        {
            // The parent tool id is stored trimmed, linking nested messages to their parent tool.
            message.SetStructuredMetadata("parentToolUseId", response.ParentToolUseId.Trim());
        }

        return message;
    }

    /// <summary>
    /// The execution id is written to every content block's metadata. The metadata is assigned back
    /// so the change holds even if the getter returns a copy.
    /// </summary>
    private static void ApplyExecutionCorrelationMetadata(DomainServices.SessionMessage? message, string? executionMessageId)
    {
        if (message is null || string.IsNullOrWhiteSpace(executionMessageId))
        {
            return;
        }

        foreach (var block in message.ContentBlocks)
        {
            var metadata = block.Metadata;
            metadata["executionMessageId"] = executionMessageId;
            block.Metadata = metadata;
        }
    }

    private static bool IsUserQuestionStateChange(ExecutorResponse response)
    {
        if (response.Type != ExecutorResponseType.Question)
        {
            return false;
        }

        // Any state other than exactly "pending" (case-sensitive) counts as a change. A response
        // without a question never does.
        return response.UserQuestion is not null
               && !string.Equals(response.UserQuestion.State, "pending", StringComparison.Ordinal);
    }

    private static DomainServices.SessionMessage BuildExecutorQuestionMessage(
        DomainModels.SessionId sessionId,
        ExecutorResponse response,
        string providerName,
        string modelName)
    {
        var question = response.UserQuestion!;
        var eventTimestamp = ResolveEventTimestamp(response.EventTimestampUtc);
        var message = new DomainServices.SessionMessage(
            Guid.NewGuid(),
            sessionId,
            MessageType.Assistant,
            ResolveQuestionProvider(providerName),
            modelName)
        {
            Timestamp = eventTimestamp
        };

        message.AddContentBlock(new ToolUseContentBlock
        {
            Id = Guid.NewGuid().ToString("D"),
            ToolId = question.QuestionId,
            ToolName = AskUserQuestionToolName,
            Parameters = string.IsNullOrWhiteSpace(question.ToolInputJson) ? "{}" : question.ToolInputJson
        });
        DomainServices.MessagePayloadMapper.ApplyUserQuestion(
            message,
            new DomainServices.StoredUserQuestion
            {
                QuestionId = question.QuestionId,
                State = "pending",
                Questions = question.Questions.Select(item => new MessageUserQuestionItemDto
                {
                    Question = item.Question,
                    Header = item.Header,
                    MultiSelect = item.MultiSelect,
                    Options = item.Options.Select(option => new MessageUserQuestionOptionDto
                    {
                        Label = option.Label,
                        Description = option.Description
                    }).ToList(),
                    AllowCustomAnswer = item.AllowCustomAnswer,
                    IsSecret = item.IsSecret
                }).ToList()
            });
        return message;
    }

    /// <summary>
    /// Known executor names map to short provider ids. Unknown names pass through unchanged.
    /// </summary>
    private static string ResolveQuestionProvider(string providerName)
    {
        return providerName switch
        {
            "ClaudeCodeCli" => "claude",
            "OpenCodeCli" => "opencode",
            "GitHubCopilot" => "copilot",
            _ => providerName
        };
    }

    private static DomainServices.SessionMessage BuildExecutorTextMessage(
        DomainModels.SessionId sessionId,
        ExecutorResponse response,
        string providerName,
        string modelName)
    {
        // Line endings are normalized to "\n" so stored markdown does not mix CRLF and LF.
        var normalized = response.Content.Replace("\r\n", "\n");
        var eventTimestamp = ResolveEventTimestamp(response.EventTimestampUtc);
        var message = new DomainServices.SessionMessage(
            Guid.NewGuid(),
            sessionId,
            MessageType.Assistant,
            providerName,
            modelName)
        {
            Timestamp = eventTimestamp
        };

        message.AddContentBlock(new TextContentBlock
        {
            Id = Guid.NewGuid().ToString("D"),
            Text = normalized,
            Format = TextFormat.Markdown,
            Metadata = BuildExecutorDebugMetadata(response, true)
        });

        return message;
    }

    private static DomainServices.SessionMessage BuildExecutorStatusMessage(
        DomainModels.SessionId sessionId,
        ExecutorResponse response,
        string providerName,
        string modelName)
    {
        var normalized = response.Content.Replace("\r\n", "\n");
        var eventTimestamp = ResolveEventTimestamp(response.EventTimestampUtc);
        var message = new DomainServices.SessionMessage(
            Guid.NewGuid(),
            sessionId,
            MessageType.Assistant,
            providerName,
            modelName)
        {
            Timestamp = eventTimestamp
        };

        message.AddContentBlock(new TextContentBlock
        {
            Id = Guid.NewGuid().ToString("D"),
            Text = normalized,
            Format = TextFormat.Markdown,
            Metadata = BuildStatusMetadata(response)
        });

        return message;
    }

    private static DomainServices.SessionMessage BuildExecutorThinkingMessage(
        DomainModels.SessionId sessionId,
        ExecutorResponse response,
        string providerName,
        string modelName)
    {
        var normalized = response.Content.Replace("\r\n", "\n");
        var eventTimestamp = ResolveEventTimestamp(response.EventTimestampUtc);
        var message = new DomainServices.SessionMessage(
            Guid.NewGuid(),
            sessionId,
            MessageType.Assistant,
            providerName,
            modelName)
        {
            Timestamp = eventTimestamp
        };

        message.AddContentBlock(new ThinkingContentBlock
        {
            Id = Guid.NewGuid().ToString("D"),
            Content = normalized,
            Metadata = BuildExecutorDebugMetadata(response, true)
        });

        return message;
    }
}
