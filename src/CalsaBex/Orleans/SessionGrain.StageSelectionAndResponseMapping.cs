/*
 * Picks and records which hero runs each proposal stage, looks up heroes chosen by hand, reports
 * session activity to a shared aggregate grain, and turns executor responses into session
 * messages. Stage selection either reuses the record kept in grain state or takes a roster member.
 * The member is either the default hero or one chosen by a deterministic hash, so the same
 * session, stage, script and roster always give the same hero. The mapping methods build one
 * assistant message per response. They tag it with correlation and parent-tool metadata so
 * messages from nested tool runs can be grouped later.
 */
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
    /// <summary>
    /// Builds the stored selection record from a hero chosen by hand; ScenarioName falls back to
    /// scriptKey when there is no scenario or it has no display name.
    /// </summary>
    private static StageHeroSelectionDto BuildStageHeroSelection(
        ProposalStageExecutorKey stageKey,
        string scriptKey,
        HeroScenarioRosterDto scenario,
        ProposalStageHeroOverride hero,
        string selectionSource,
        bool usedFallback,
        DateTime nowUtc)
    {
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

    /// <summary>
    /// Same record as the overload above, but filled from a roster member, whose name and icon
    /// fields are named differently.
    /// </summary>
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

    /// <summary>
    /// Reads the selection already persisted in grain state for this stage, so a stage keeps its
    /// hero; returns null when the stage has none yet.
    /// </summary>
    private StageHeroSelectionDto? TryGetExistingStageSelection(ProposalStageExecutorKey stageKey)
    {
        return _state.State.StageHeroSelectionMapByStageKey.TryGetValue(stageKey, out var existingSelection)
            ? existingSelection
            : null;
    }

    /// <summary>
    /// Only the two roster-driven sources match, ignoring case; fallback sources such as
    /// system-default-hero or special-emergency-team return false.
    /// </summary>
    private static bool IsRosterBasedStageSelectionSource(string? selectionSource)
    {
        return string.Equals(selectionSource, "scenario-random-member", StringComparison.OrdinalIgnoreCase)
               || string.Equals(selectionSource, "scenario-captain", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Takes the first member flagged as default that is also eligible, so a disabled or missing
    /// default is skipped in favour of a later eligible default; null when no scenario or none
    /// qualifies.
    /// </summary>
    private static HeroScenarioMemberDto? FindSystemDefaultHero(HeroScenarioRosterDto? scenario)
    {
        if (scenario is null)
        {
            return null;
        }

        return scenario.Members
            .Where(member => member.IsDefault)
            .FirstOrDefault(IsEligibleScenarioMember);
    }

    /// <summary>
    /// Any value other than special-emergency-team (case-insensitive), including null, maps to
    /// system-default-hero.
    /// </summary>
    private static string ResolveFallbackSelectionSource(HeroScenarioMemberDto member)
    {
        return string.Equals(member.FallbackSource, "special-emergency-team", StringComparison.OrdinalIgnoreCase)
            ? "special-emergency-team"
            : "system-default-hero";
    }

    /// <summary>
    /// Matches hero ids ignoring case and does not check eligibility, so a disabled or missing
    /// member can still be returned.
    /// </summary>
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

    /// <summary>
    /// A member qualifies only with a non-blank HeroId, enabled and not missing; null is rejected
    /// so it can be passed straight to FirstOrDefault.
    /// </summary>
    private static bool IsEligibleScenarioMember(HeroScenarioMemberDto? member)
    {
        return member is not null
               && !string.IsNullOrWhiteSpace(member.HeroId)
               && member.IsEnabled
               && !member.IsMissing;
    }

    /// <summary>
    /// Default members are left out, since they serve as the fallback. Sorting by normalized id
    /// makes the candidate order, and so the hashed index, independent of how the roster lists its
    /// members; OrderBy is stable, so equal ids keep roster order.
    /// </summary>
    private static IReadOnlyList<HeroScenarioMemberDto> GetEligibleRandomScenarioMembers(HeroScenarioRosterDto? scenario)
    {
        if (scenario is null)
        {
            return Array.Empty<HeroScenarioMemberDto>();
        }

        return scenario.Members
            .Where(member => !member.IsDefault && IsEligibleScenarioMember(member))
            .OrderBy(member => NormalizeDeterministicSeedToken(member.HeroId))
            .ToList();
    }

    /// <summary>
    /// Returns null when no non-default member is eligible, leaving the caller to fall back to
    /// another source.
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

        // The candidate ids go into the seed, so adding, removing or renaming an eligible member
        // can change which hero the same stage gets.
        var seedMaterial = BuildProposalStageDeterministicSeed(
            sessionId,
            stageKey,
            scriptKey,
            candidates.Select(candidate => candidate.HeroId));
        var selectionIndex = ComputeDeterministicSelectionIndex(seedMaterial, candidates.Count);
        return candidates[selectionIndex];
    }

    /// <summary>
    /// Joins the normalized session id, stage storage key, script key and candidate ids with "|".
    /// Example: session " ABC ", script "Review", candidates "h1","H2" give "abc|&lt;stage
    /// key&gt;|review|h1|h2". Blank candidate ids are dropped, but null inputs elsewhere still
    /// leave their empty segment, so the segment count stays fixed.
    /// </summary>
    internal static string BuildProposalStageDeterministicSeed(
        string? sessionId,
        ProposalStageExecutorKey stageKey,
        string? scriptKey,
        IEnumerable<string?> candidateHeroIds)
    {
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

    /// <summary>
    /// Hashes the seed with 32-bit FNV-1a over its UTF-16 chars, then takes the remainder by the
    /// candidate count. The result is always in 0..candidateCount-1, so the int cast cannot
    /// overflow. For example, with 4 candidates only the low two bits of the hash decide the index.
    /// </summary>
    internal static int ComputeDeterministicSelectionIndex(
        string seedMaterial,
        int candidateCount)
    {
        // A zero or negative count would mean modulo by zero or a meaningless range, so it throws
        // instead.
        if (candidateCount <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(candidateCount), candidateCount, null);
        }

        const uint fnvOffsetBasis = 2166136261;
        const uint fnvPrime = 16777619;

        var hash = fnvOffsetBasis;
        // A null seed hashes like an empty one; the hash relies on uint multiplication wrapping
        // modulo 2^32.
        foreach (var character in seedMaterial ?? string.Empty)
        {
            hash ^= character;
            hash *= fnvPrime;
        }

        return (int)(hash % (uint)candidateCount);
    }

    /// <summary>
    /// Trims and lowercases with the invariant culture, so " H1 " and "h1" seed identically; null
    /// becomes an empty token.
    /// </summary>
    private static string NormalizeDeterministicSeedToken(string? value)
    {
        return value?.Trim().ToLowerInvariant() ?? string.Empty;
    }

    /// <summary>
    /// Resolves a hero id typed by hand into an override. Blank, non-Guid and empty-Guid ids return
    /// null before any database round trip, and the trimmed string is what gets looked up.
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

        // The lookup runs inside a unit of work from the grain's service provider; a hero that is
        // not found gives null rather than an exception.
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
    /// Best-effort report to the activity aggregate grain. Each read that fails is logged and the
    /// report carries on or stops, and the outer catch keeps any exception from reaching the
    /// caller.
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

            // Without a session there is no status to report, so nothing is sent.
            if (session is null)
                return;

            // The run start time is reported only while the session counts as active for
            // summaries; otherwise startedAt is null.
            var isActive = DomainModels.SessionRuntimeState.IsActiveForSummary(session);
            var startedAt = isActive ? _runStartedAt : null;
            // Stays 0 when the message bucket cannot be read, so the report still goes out.
            var pendingMessageCount = 0;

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
    /// Sends a failure timestamp to the aggregate grain; errors are only logged so failure handling
    /// itself never throws.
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

    /// <summary>
    /// Explicit interface members forward to the grain's own mappers; this one passes the envelope
    /// stream through unchanged.
    /// </summary>
    IAsyncEnumerable<DomainServices.SessionMessage> IExecutorStreamMapper.MapExecutorStreamAsync(
        IAsyncEnumerable<ExecutorStreamEnvelope> responseStream,
        DomainModels.MessageHeroSnapshotDto? heroSnapshot,
        CancellationToken token)
        => MapStreamAsync(responseStream, heroSnapshot, token);

    /// <summary>
    /// Forwards Claude responses, passing null for the mapper's extra argument after the hero
    /// snapshot.
    /// </summary>
    IAsyncEnumerable<DomainServices.SessionMessage> IExecutorStreamMapper.MapClaudeResponsesAsync(
        IAsyncEnumerable<ClaudeCodeResponse> responseStream,
        DomainModels.MessageHeroSnapshotDto? heroSnapshot,
        CancellationToken token)
        => MapExecutorResponsesAsync(responseStream, heroSnapshot, null, token);

    /// <summary>
    /// Forwards with the provider, model and platform names given, again with null for the extra
    /// argument.
    /// </summary>
    IAsyncEnumerable<DomainServices.SessionMessage> IExecutorStreamMapper.MapExecutorResponsesAsync(
        IAsyncEnumerable<ExecutorResponse> responseStream,
        string providerName,
        string modelName,
        string debugPlatform,
        DomainModels.MessageHeroSnapshotDto? heroSnapshot,
        CancellationToken token)
        => MapExecutorResponsesAsync(responseStream, providerName, modelName, debugPlatform, heroSnapshot, null, token);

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
        // Narrows the tracker to the parent tool use, so nested tool calls are tracked separately
        // from top-level ones.
        toolWindowTracker = toolWindowTracker?.ForSource(response.ParentToolUseId);
        if (response.Type != ExecutorResponseType.ToolCall)
        {
            // Every non-tool-call response marks a boundary in the tracker, even one that yields
            // no message below.
            toolWindowTracker?.ObserveBoundary(response);
        }

        // Text, status and thinking responses with empty content produce no message. A tool
        // result still "in progress" is built as a tool use. Error responses are always marked as
        // errors. Questions need at least one item.
        var message = response.Type switch
        {
            ExecutorResponseType.Text when !string.IsNullOrEmpty(response.Content) =>
                BuildExecutorTextMessage(sessionId, response, providerName, modelName),
            ExecutorResponseType.Status when !string.IsNullOrEmpty(response.Content) =>
                BuildExecutorStatusMessage(sessionId, response, providerName, modelName),
            ExecutorResponseType.Thinking when !string.IsNullOrEmpty(response.Content) =>
                BuildExecutorThinkingMessage(sessionId, response, providerName, modelName),
            ExecutorResponseType.ToolCall =>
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

        // Runs even when message is null; the helper returns at once in that case.
        ApplyExecutionCorrelationMetadata(message, executionMessageId);

        if (message is not null && !string.IsNullOrWhiteSpace(response.ParentToolUseId))
        {
            // Lets nested tool output be linked to the tool call that produced it.
            message.SetStructuredMetadata("parentToolUseId", response.ParentToolUseId.Trim());
        }

        return message;
    }

    /// <summary>
    /// Stamps the execution id on every content block of the message so blocks from one run can be
    /// correlated; skipped for a null message or blank id.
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
            // Writing the dictionary back keeps the edit even if the Metadata getter hands out a
            // separate dictionary.
            block.Metadata = metadata;
        }
    }

    /// <summary>
    /// True for a question response whose state is anything but exactly "pending" (case-sensitive),
    /// including a null state; false for other response types or a missing question.
    /// </summary>
    private static bool IsUserQuestionStateChange(ExecutorResponse response)
    {
        if (response.Type != ExecutorResponseType.Question)
        {
            return false;
        }

        return response.UserQuestion is not null
               && !string.Equals(response.UserQuestion.State, "pending", StringComparison.Ordinal);
    }

    /// <summary>
    /// Relies on the caller's guard that UserQuestion exists with at least one item. The message
    /// carries a tool-use block for the ask-user tool plus the stored question, whose state is
    /// always set to pending whatever the incoming state was.
    /// </summary>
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
    /// Maps CLI provider names to short names with exact, case-sensitive matches; any other name
    /// passes through unchanged.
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

    /// <summary>
    /// Builds a markdown text message timestamped from the event; CRLF becomes LF, while a lone CR
    /// is left as is.
    /// </summary>
    private static DomainServices.SessionMessage BuildExecutorTextMessage(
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
            Metadata = BuildExecutorDebugMetadata(response, true)
        });

        return message;
    }

    /// <summary>
    /// Same shape as the text message, but the block metadata comes from the status builder instead
    /// of the executor debug metadata.
    /// </summary>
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

    /// <summary>
    /// Builds the message around a thinking block rather than a text block, with the same newline
    /// handling and debug metadata as text.
    /// </summary>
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
