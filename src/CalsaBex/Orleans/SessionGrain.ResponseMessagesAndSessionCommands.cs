/*
 * Converts executor responses into persisted session messages and hosts the grain's session
 * lifecycle commands. Tool calls, tool results and final results each become a SessionMessage
 * carrying one content block, whose metadata comes from shared dictionary builders. Those builders
 * pass timestamps through ResolveEventTimestamp, so the message timestamp, the fallback tool ids
 * and the metadata strings all agree. The lifecycle commands share one pattern: initialize grain
 * state, run a SessionGrainDbService call inside a unit of work, usually broadcast a
 * session-updated event, then return a fresh response. CalreroTask dispatch failures are handled
 * in independent guarded steps, so one failing step does not stop the rest.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Orleans;
using Orleans.Runtime;
using CalsaBex.DomainServices;
using CalsaBex.Dlc;
using CalsaBex.Models;
using CalsaBex.Application;
using CalsaBex.Application.Contracts;
using CalsaBex.DomainServices.Contracts;
using CalsaBex.SignalR;
using System.Diagnostics.CodeAnalysis;
using System.Text.Json;
using Volo.Abp.Domain.Entities;

namespace CalsaBex.Orleans;

internal partial class SessionGrain : Grain, ISessionGrain, IResettableGrain, IExecutorStreamMapper
{
    /// <summary>
    /// Returns true only in one case: the first result block has subtype "success" (case ignored),
    /// its Result is null or whitespace, and no text delta streamed this turn. For example, subtype
    /// "Success", Result " " and no delta gives true. If a delta had streamed, the user already saw
    /// text, so there is nothing to warn about.
    /// </summary>
    internal static bool ShouldWarnOnExecutorEmptySuccessResult(
        SessionMessage message,
        bool sawTextDeltaInCurrentTurn)
    {
        var resultBlock = message.ContentBlocks.OfType<ResultContentBlock>().FirstOrDefault();
        if (resultBlock is null)
        {
            return false;
        }

        if (!string.Equals(resultBlock.Subtype, "success", StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }

        if (!string.IsNullOrWhiteSpace(resultBlock.Result))
        {
            return false;
        }

        return !sawTextDeltaInCurrentTurn;
    }

    /// <summary>
    /// Stricter than the warning check because it uses IsNullOrEmpty rather than
    /// IsNullOrWhiteSpace. Content of " " is therefore not treated as empty, and this returns
    /// false.
    /// </summary>
    private static bool ShouldTreatEmptyCompletionAsError(
        ExecutorResponse response,
        bool sawTextDeltaInCurrentTurn)
    {
        return !sawTextDeltaInCurrentTurn && string.IsNullOrEmpty(response.Content);
    }

    /// <summary>
    /// Writes at trace level only, so the stage entries are invisible unless trace logging is
    /// enabled for this logger. The arguments follow the order of the template placeholders.
    /// </summary>
    private void LogExecutorPipelineStage(
        string stage,
        SessionId sessionId,
        string providerName,
        ExecutorResponseType responseType,
        string? subtype,
        int contentLength,
        bool sawTextDeltaInCurrentTurn)
    {
        _logger.LogTrace(
            "CLI result pipeline provider={Provider} stage={Stage} sessionId={SessionId} responseType={ResponseType} subtype={Subtype} contentLength={ContentLength} sawTextDelta={SawTextDelta}",
            providerName,
            stage,
            sessionId.Value,
            responseType,
            subtype,
            contentLength,
            sawTextDeltaInCurrentTurn);
    }

    /// <summary>
    /// A non-blank subtype on the message's first result block wins. Otherwise the subtype is
    /// derived from the response type. Running tool calls use the shared running-status constant. A
    /// Status response gives its retry state lowercased, or "status" when RetryStatus is null.
    /// </summary>
    private static string ExtractExecutorSubtype(
        ExecutorResponse response,
        SessionMessage message)
    {
        var messageResult = message.ContentBlocks.OfType<ResultContentBlock>().FirstOrDefault();
        if (messageResult is not null && !string.IsNullOrWhiteSpace(messageResult.Subtype))
        {
            return messageResult.Subtype!;
        }

        return response.Type switch
        {
            ExecutorResponseType.ToolCall => response.LifecycleStatus switch
            {
                ExecutorToolLifecycleStatus.Running    => AgentWorkActiveStatusRunning,
                ExecutorToolLifecycleStatus.Completed => "completed",
                ExecutorToolLifecycleStatus.Failed    => "failed",
                _                                         => "unknown"
            },
            ExecutorResponseType.Text    => "text_delta",
            ExecutorResponseType.Status       => response.RetryStatus?.State.ToString().ToLowerInvariant() ?? "status",
            ExecutorResponseType.Thinking     => "thinking",
            ExecutorResponseType.Completion   => "success",
            ExecutorResponseType.Error         => "error",
            _                                       => "unknown"
        };
    }

    /// <summary>
    /// Checks block kinds in a fixed priority: result, text, thinking, tool result, tool use. The
    /// first kind present decides the answer even if it is empty, so a message holding an empty
    /// result block and a text block returns 0. Null text fields count as 0.
    /// </summary>
    private static int GetContentLengthFromSessionMessage(SessionMessage message)
    {
        var resultBlock = message.ContentBlocks.OfType<ResultContentBlock>().FirstOrDefault();
        if (resultBlock is not null)
        {
            return resultBlock.Result?.Length ?? 0;
        }

        var textBlock = message.ContentBlocks.OfType<TextContentBlock>().FirstOrDefault();
        if (textBlock is not null)
        {
            return textBlock.Text?.Length ?? 0;
        }

        var thinkingBlock = message.ContentBlocks.OfType<ThinkingContentBlock>().FirstOrDefault();
        if (thinkingBlock is not null)
        {
            return thinkingBlock.Content?.Length ?? 0;
        }

        var toolResultBlock = message.ContentBlocks.OfType<ToolResultContentBlock>().FirstOrDefault();
        if (toolResultBlock is not null)
        {
            return toolResultBlock.Result?.Length ?? 0;
        }

        var toolUseBlock = message.ContentBlocks.OfType<ToolUseContentBlock>().FirstOrDefault();
        if (toolUseBlock is not null)
        {
            return toolUseBlock.Parameters?.Length ?? 0;
        }

        return 0;
    }

    /// <summary>
    /// Builds a ToolUse message holding one block. Without a tracker, a new one is created for this
    /// call alone, so the group id and item index come from a tracker that has seen only this
    /// response.
    /// </summary>
    private static SessionMessage BuildExecutorToolUseMessage(
        SessionId sessionId,
        ExecutorResponse response,
        string providerName,
        string? modelName,
        ExecutorToolWindowTracker? toolWindowTracker)
    {
        var eventTimestamp = ResolveEventTimestamp(response.EventTimestampUtc);
        // A missing id falls back to a timestamp-derived id. When the event carries no timestamp,
        // every such call produces the same id, because the default timestamp is passed through
        // unchanged.
        var toolCallId = ResolveToolCallId(response.ToolCallId, eventTimestamp);
        var toolWindowMetadata = (toolWindowTracker ?? new ExecutorToolWindowTracker()).Resolve(response, toolCallId);
        var message = new SessionMessage(
            Guid.NewGuid(),
            sessionId,
            MessageType.ToolUse,
            providerName,
            modelName)
        {
            Timestamp = eventTimestamp
        };

        var block = new ToolUseContentBlock
        {
            Id = Guid.NewGuid().ToString("D"),
            ToolId = toolCallId,
            ToolName = response.ToolName ?? "tool_call",
            Parameters = string.IsNullOrWhiteSpace(response.ToolArguments)
                ? "{}"
                : response.ToolArguments,
            Metadata = BuildToolLifecycleMetadata(response, toolCallId, toolWindowMetadata)
        };

        message.AddContentBlock(block);
        return message;
    }

    /// <summary>
    /// Builds a ToolResult message. Only the Failed lifecycle status marks it as an error. The same
    /// tracker rules and fallback tool-id rules apply as for tool-use messages.
    /// </summary>
    private static SessionMessage BuildExecutorToolResultMessage(
        SessionId sessionId,
        ExecutorResponse response,
        string providerName,
        string? modelName,
        ExecutorToolWindowTracker? toolWindowTracker)
    {
        var eventTimestamp = ResolveEventTimestamp(response.EventTimestampUtc);
        var toolCallId = ResolveToolCallId(response.ToolCallId, eventTimestamp);
        var toolWindowMetadata = (toolWindowTracker ?? new ExecutorToolWindowTracker()).Resolve(response, toolCallId);
        var isError = response.LifecycleStatus == ExecutorToolLifecycleStatus.Failed;
        // The ?? operator falls through only on null, so an empty ErrorPayload.Content is kept
        // instead of ErrorMessage. This differs from the block's ErrorMessage, where FirstNonEmpty
        // also skips whitespace.
        var result = isError
            ? response.ErrorPayload?.Content ?? response.ErrorMessage ?? string.Empty
            : response.ResultPayload?.Content ?? response.Content ?? string.Empty;
        var message = new SessionMessage(
            Guid.NewGuid(),
            sessionId,
            MessageType.ToolResult,
            providerName,
            modelName)
        {
            Timestamp = eventTimestamp
        };

        var block = new ToolResultContentBlock
        {
            Id = Guid.NewGuid().ToString("D"),
            ToolId = toolCallId,
            IsError = isError,
            Result = result,
            ErrorMessage = isError ? FirstNonEmpty(response.ErrorSummary, response.ErrorMessage) : null,
            Metadata = BuildToolLifecycleMetadata(response, toolCallId, toolWindowMetadata)
        };

        message.AddContentBlock(block);
        return message;
    }

    /// <summary>
    /// Builds the final Result message for a turn. DurationApiMs reuses DurationMs, the turn count
    /// is fixed at 1 and the cost is fixed at 0.
    /// </summary>
    private static SessionMessage BuildExecutorResultMessage(
        SessionId sessionId,
        ExecutorResponse response,
        bool isError,
        string providerName,
        string? modelName)
    {
        var eventTimestamp = ResolveEventTimestamp(response.EventTimestampUtc);
        var message = new SessionMessage(
            Guid.NewGuid(),
            sessionId,
            MessageType.Result,
            providerName,
            modelName)
        {
            IsResultMessage = true,
            Timestamp = eventTimestamp
        };

        // Clamps the token counts. For example, prompt 100 and cached 30 give regular 70 and
        // cached 30. Cached -5 gives cached 0 and regular 100. Cached 150 gives regular 0 while
        // input_tokens stays 100. The anonymous property names become the JSON keys.
        var usage = new
        {
            input_tokens = response.PromptTokens,
            regular_input_tokens = Math.Max(0, response.PromptTokens - Math.Max(0, response.CachedPromptTokens)),
            cached_input_tokens = Math.Max(0, response.CachedPromptTokens),
            output_tokens = response.CompletionTokens
        };
        var usageJson = JsonSerializer.Serialize(usage);

        var resultBlock = new ResultContentBlock
        {
            Id = Guid.NewGuid().ToString("D"),
            Subtype = isError ? "error" : "success",
            DurationMs = response.DurationMs,
            DurationApiMs = response.DurationMs,
            IsError = isError,
            NumTurns = 1,
            TotalCostUsd = 0,
            Usage = usageJson,
            Result = isError
                ? FirstNonEmpty(ResolveExecutorErrorResult(response), "The executor completed without producing a response.")
                : response.Content,
            Metadata = BuildExecutorDebugMetadata(response, includeStreamingFragment: false)
        };

        message.AddContentBlock(resultBlock);
        return message;
    }

    /// <summary>
    /// Joins the parent id, the tool id (or a placeholder), the lifecycle status and the round-trip
    /// timestamp with '|'. A null parent id becomes an empty first field. Events with the same id
    /// but different statuses get different keys. Events matching in all four parts share a key.
    /// </summary>
    private static string BuildExecutorToolEventKey(ExecutorResponse response)
    {
        var toolCallId = string.IsNullOrWhiteSpace(response.ToolCallId)
            ? "(missing-id)"
            : response.ToolCallId;
        var timestamp = ResolveEventTimestamp(response.EventTimestampUtc).ToString("O");

        return $"{response.ParentToolUseId}|{toolCallId}|{response.LifecycleStatus}|{timestamp}";
    }

    /// <summary>
    /// Nine keys are always present, and the summary values among them may be null. The optional
    /// tool keys are added only when their values are non-blank. Payload preview, truncation flag
    /// and original length are copied only from payloads that exist.
    /// </summary>
    private static Dictionary<string, object> BuildToolLifecycleMetadata(
        ExecutorResponse response,
        string toolId,
        ToolWindowMetadata toolWindowMetadata)
    {
        var metadata = new Dictionary<string, object>
        {
            ["toolCallId"] = toolId,
            ["toolName"] = response.ToolName ?? "tool_call",
            ["lifecycleStatus"] = response.LifecycleStatus.ToString().ToLowerInvariant(),
            ["argumentSummary"] = response.ArgumentSummary,
            ["resultSummary"] = response.ResultSummary,
            ["errorSummary"] = response.ErrorSummary,
            ["toolGroupId"] = toolWindowMetadata.GroupId,
            ["toolGroupItemIndex"] = toolWindowMetadata.ItemIndex,
            ["eventTimestamp"] = ResolveEventTimestamp(response.EventTimestampUtc).ToString("O")
        };

        if (!string.IsNullOrWhiteSpace(response.ToolKind))
        {
            metadata["toolKind"] = response.ToolKind;
        }

        if (!string.IsNullOrWhiteSpace(response.ToolServer))
        {
            metadata["toolServer"] = response.ToolServer;
        }

        if (!string.IsNullOrWhiteSpace(response.ToolRawName))
        {
            metadata["toolRawName"] = response.ToolRawName;
        }

        if (!string.IsNullOrWhiteSpace(response.ToolResultStructured))
        {
            metadata["resultStructured"] = response.ToolResultStructured;
        }

        if (response.ResultPayload is not null)
        {
            metadata["resultPayloadPreview"] = response.ResultPayload.Preview;
            metadata["resultPayloadTruncated"] = response.ResultPayload.IsTruncated;
            metadata["resultPayloadOriginalLength"] = response.ResultPayload.OriginalLength;
        }

        if (response.ErrorPayload is not null)
        {
            metadata["errorPayloadPreview"] = response.ErrorPayload.Preview;
            metadata["errorPayloadTruncated"] = response.ErrorPayload.IsTruncated;
            metadata["errorPayloadOriginalLength"] = response.ErrorPayload.OriginalLength;
        }

        return metadata;
    }

    /// <summary>
    /// Collects only non-blank identifiers and set flags. A response with none of them yields an
    /// empty dictionary, or one holding only streamingFragment.
    /// </summary>
    private static Dictionary<string, object> BuildExecutorDebugMetadata(
        ExecutorResponse response,
        bool includeStreamingFragment)
    {
        var metadata = new Dictionary<string, object>();

        if (includeStreamingFragment)
        {
            metadata["streamingFragment"] = true;
        }

        AddMetadataValue(metadata, "sessionId", response.ProviderSessionId);
        AddMetadataValue(metadata, "requestedSessionId", response.RequestedProviderSessionId);
        AddMetadataValue(metadata, "bindingKey", response.SessionBindingKey);
        AddMetadataValue(metadata, "runtimeFingerprint", response.RuntimeFingerprint);
        AddMetadataValue(metadata, "poolFingerprint", response.PoolFingerprint);
        AddMetadataValue(metadata, "resumeMode", response.ResumeMode);
        AddMetadataValue(metadata, "responseSegmentId", response.ResponseSegmentId);
        AddMetadataValue(metadata, "reasoningId", response.ReasoningId);
        if (response.CopilotSourceTracked)
        {
            metadata["copilotSourceTracked"] = true;
        }

        if (response.TotalResponseSizeBytes.HasValue)
        {
            metadata["totalResponseSizeBytes"] = response.TotalResponseSizeBytes.Value;
        }

        if (response.StartsResponseSegment)
        {
            metadata["startsResponseSegment"] = true;
        }

        // The check covers every key except streamingFragment. A fragment flag alone therefore
        // never adds eventTimestamp.
        if (metadata.ContainsKey("sessionId")
            || metadata.ContainsKey("requestedSessionId")
            || metadata.ContainsKey("bindingKey")
            || metadata.ContainsKey("runtimeFingerprint")
            || metadata.ContainsKey("poolFingerprint")
            || metadata.ContainsKey("resumeMode")
            || metadata.ContainsKey("responseSegmentId")
            || metadata.ContainsKey("reasoningId")
            || metadata.ContainsKey("copilotSourceTracked")
            || metadata.ContainsKey("totalResponseSizeBytes")
            || metadata.ContainsKey("startsResponseSegment"))
        {
            metadata["eventTimestamp"] = ResolveEventTimestamp(response.EventTimestampUtc).ToString("O");
        }

        return metadata;
    }

    /// <summary>
    /// Layers status fields on top of debug metadata that is always marked as a streaming fragment.
    /// With no RetryStatus, only statusKind "notice" is added. With one, statusKind is "retry" and
    /// the state, summary, attempt counts and any delay, reason and diagnostic are added.
    /// </summary>
    private static Dictionary<string, object> BuildStatusMetadata(ExecutorResponse response)
    {
        var metadata = BuildExecutorDebugMetadata(response, includeStreamingFragment: true);
        metadata["statusKind"] = response.RetryStatus is null ? "notice" : "retry";

        if (response.RetryStatus is null)
        {
            return metadata;
        }

        metadata["statusState"] = response.RetryStatus.State.ToString().ToLowerInvariant();
        metadata["statusSummary"] = response.RetryStatus.Summary;
        metadata["statusAttempt"] = response.RetryStatus.Attempt;
        metadata["statusMaxAttempts"] = response.RetryStatus.MaxAttempts;
        if (response.RetryStatus.DelayMilliseconds.HasValue)
        {
            metadata["statusDelayMs"] = response.RetryStatus.DelayMilliseconds.Value;
        }

        AddMetadataValue(metadata, "statusReason", response.RetryStatus.Reason);
        AddMetadataValue(metadata, "statusDiagnostic", response.RetryStatus.Diagnostic);

        return metadata;
    }

    /// <summary>
    /// Skips null and whitespace values, so an absent value leaves no key at all rather than an
    /// empty entry.
    /// </summary>
    private static void AddMetadataValue(
        Dictionary<string, object> metadata,
        string key,
        string? value)
    {
        if (!string.IsNullOrWhiteSpace(value))
        {
            metadata[key] = value;
        }
    }

    /// <summary>
    /// A default DateTime means "no timestamp" and is returned unchanged rather than normalized.
    /// Every other value goes through MessagePayloadMapper.NormalizeUtc.
    /// </summary>
    private static DateTime ResolveEventTimestamp(DateTime eventTimestamp)
    {
        return eventTimestamp == default
            ? default
            : MessagePayloadMapper.NormalizeUtc(eventTimestamp);
    }

    private static string ResolveToolCallId(string? toolCallId, DateTime timestamp)
    {
        if (!string.IsNullOrWhiteSpace(toolCallId))
        {
            return toolCallId;
        }

        // The format runs from year to millisecond, giving "legacy-tool-" followed by seventeen
        // digits. Two calls without ids in the same millisecond therefore get the same id.
        return $"legacy-tool-{timestamp:yyyyMMddHHmmssfff}";
    }

    /// <summary>
    /// Returns the first argument that is not null or whitespace. Returns null when all are blank
    /// or no arguments are given.
    /// </summary>
    private static string? FirstNonEmpty(params string?[] values)
    {
        foreach (var value in values)
        {
            if (!string.IsNullOrWhiteSpace(value))
            {
                return value;
            }
        }

        return null;
    }

    /// <summary>
    /// Prefers Content, then the error payload content, then the error message, then the error
    /// summary. It returns an empty string instead of null so the caller can chain another
    /// fallback.
    /// </summary>
    private static string ResolveExecutorErrorResult(ExecutorResponse response)
    {
        return FirstNonEmpty(response.Content, response.ErrorPayload?.Content, response.ErrorMessage, response.ErrorSummary)
               ?? string.Empty;
    }

    /// <summary>
    /// Fires once: the period is infinite, and the tick disposes the timer before awaiting the
    /// callback. The closure reads the timer variable, which is assigned when registration returns,
    /// and the null-conditional covers the case where it is still null. KeepAlive holds the grain
    /// activation while the timer is pending.
    /// </summary>
    internal void ScheduleOneShot(Func<Task> callback, TimeSpan dueTime)
    {
        IGrainTimer? timer = null;
        timer = this.RegisterGrainTimer(
            async _ =>
            {
                timer?.Dispose();
                await callback();
            },
            new GrainTimerCreationOptions(dueTime, Timeout.InfiniteTimeSpan)
            {
                KeepAlive = true
            });
    }

    /// <summary>
    /// Persists the update inside a unit of work, logs it and broadcasts unless the command
    /// suppresses that. It then rebuilds the response through GetSessionResponseAsync rather than
    /// returning the updated entity.
    /// </summary>
    public async Task<SessionResponseDto> UpdateSessionAsync(SessionUpdateCommand command)
    {
        await EnsureStateInitializedAsync();
        var session = await _serviceProvider.RunInUoWAsync(async (SessionGrainDbService s)
            => await s.UpdateSessionAsync(_state.State.SessionId, command));

        _logger.LogInformation(
            "Updated session {SessionId} through grain lifecycle command",
            session.Id.Value);

        if (!command.SuppressSessionUpdatedBroadcast)
        {
            await BroadcastSessionUpdatedAsync(session.Id);
        }

        return await GetSessionResponseAsync();
    }

    /// <summary>
    /// Unlike the other commands here, this one sends no session-updated broadcast after
    /// persisting.
    /// </summary>
    public async Task<SessionResponseDto> AddUserMetadataAsync(IReadOnlyDictionary<string, string> entries)
    {
        await EnsureStateInitializedAsync();
        await _serviceProvider.RunInUoWAsync(async (SessionGrainDbService s)
            => await s.AddUserMetadataAsync(_state.State.SessionId, entries));
        return await GetSessionResponseAsync();
    }

    /// <summary>
    /// Always broadcasts, using the grain's own session id.
    /// </summary>
    public async Task SetProposalNameAsync(string proposalName)
    {
        await EnsureStateInitializedAsync();
        await _serviceProvider.RunInUoWAsync(async (SessionGrainDbService s)
            => await s.SetProposalNameAsync(_state.State.SessionId, proposalName));
        _logger.LogInformation(
            "Updated proposal name for session {SessionId} through grain lifecycle command",
            _state.State.SessionId.Value);
        await BroadcastSessionUpdatedAsync(_state.State.SessionId);
    }

    /// <summary>
    /// The broadcast waits until the completion has been persisted, so listeners see the completed
    /// state.
    /// </summary>
    public async Task<SessionResponseDto> CompleteAsync()
    {
        await EnsureStateInitializedAsync();
        var session = await _serviceProvider.RunInUoWAsync(async (SessionGrainDbService s) => await s.CompleteSessionAsync(_state.State.SessionId));
        await BroadcastSessionUpdatedAsync(session.Id);
        return await GetSessionResponseAsync();
    }

    /// <summary>
    /// Each step runs in sequence. Notifications stop without a final read, any reply wait is
    /// interrupted with the Delete reason, and scheduled messages are discarded before the row is
    /// removed.
    /// </summary>
    public async Task DeleteAsync()
    {
        await EnsureStateInitializedAsync();
        await StopNotificationsForRunAsync(publishFinalRead: false);
        await InterruptWaitingForReplyAsync(WaitingForReplyInterruptReason.Delete);
        var sessionId = _state.State.SessionId;
        await DiscardScheduledMessagesAsync();
        // The session is read before deletion, because afterwards the row is gone and the deleted
        // event could not be given its data.
        var existing = await _serviceProvider.RunInUoWAsync(async (SessionGrainDbService s) => await s.SessionGrainGetAsync(sessionId));
        await _serviceProvider.RunInUoWAsync(async (SessionGrainDbService s)
            => await s.DeleteSessionAsync(sessionId));
        await TryEmitSessionDeletedAsync(existing);
        // After the row is deleted, the route cache entry is dropped and the activation is asked
        // to deactivate once idle.
        SessionRouteCache.Forget(sessionId);
        _logger.LogInformation(
            "Deleted session {SessionId} through grain lifecycle command",
            sessionId.Value);
        DeactivateOnIdle();
    }

    public async Task<bool> IsProposalOptimizedAsync()
    {
        await EnsureStateInitializedAsync();
        return await _serviceProvider.RunInUoWAsync(async (SessionGrainDbService s) => await s.IsProposalOptimizedAsync(_state.State.SessionId));
    }

    /// <summary>
    /// Returns the status the session had before optimization started. Callers pass it back to the
    /// complete or recover command so the session can be restored.
    /// </summary>
    public async Task<SessionStatus> StartManualDescriptionOptimizationAsync()
    {
        await EnsureStateInitializedAsync();
        var previousStatus = await _serviceProvider.RunInUoWAsync(async (SessionGrainDbService s) => await s.StartManualDescriptionOptimizationAsync(_state.State.SessionId));
        await BroadcastSessionUpdatedAsync(_state.State.SessionId);
        return previousStatus;
    }

    /// <summary>
    /// Persists the optimized description, restores state using the earlier status, broadcasts,
    /// then returns a fresh response.
    /// </summary>
    public async Task<SessionResponseDto> CompleteManualDescriptionOptimizationAsync(string optimizedDescription, SessionStatus previousStatus)
    {
        await EnsureStateInitializedAsync();
        var session = await _serviceProvider.RunInUoWAsync(async (SessionGrainDbService s) => await s.CompleteManualDescriptionOptimizationAsync(_state.State.SessionId, optimizedDescription, previousStatus));
        await BroadcastSessionUpdatedAsync(_state.State.SessionId);
        return await GetSessionResponseAsync();
    }

    /// <summary>
    /// Returns the session to the supplied earlier status, for example after an optimization
    /// attempt is abandoned, and broadcasts the change.
    /// </summary>
    public async Task RecoverManualDescriptionOptimizationAsync(SessionStatus previousStatus)
    {
        await EnsureStateInitializedAsync();
        await _serviceProvider.RunInUoWAsync(async (SessionGrainDbService s) => await s.RecoverManualDescriptionOptimizationAsync(_state.State.SessionId, previousStatus));
        await BroadcastSessionUpdatedAsync(_state.State.SessionId);
    }

    public async Task<bool> InitializeProposalSessionAsync(ProposalSessionInitializationCommand command)
        => await ProposalSessionComponent.InitializeProposalSessionAsync(command);

    public async Task SendCalreroTaskInitialMessageAsync(CalreroTaskInitialMessageCommand command)
        => await ChatSessionComponent.SendCalreroTaskInitialMessageAsync(command);

    /// <summary>
    /// The read, the metadata upsert and the write run in one unit of work. The update command sets
    /// only Metadata. The broadcast follows once that work has finished.
    /// </summary>
    internal async Task UpdateCalreroTaskDispatchLifecycleAsync(
        CalreroTaskInitialMessageCommand command,
        string status,
        string? error = null)
    {
        await _serviceProvider.RunInUoWAsync(async (SessionGrainDbService dbService) =>
        {
            var session = await dbService.SessionGrainGetAsync(command.SessionId);
            var metadata = AutoTaskDispatchMetadata.Upsert(
                session.Metadata,
                status,
                command.PromptId,
                command.ProjectId,
                command.ProjectName,
                command.ProjectPath,
                command.RepositoryPath,
                command.WorkingDirectory,
                error);

            await dbService.UpdateSessionAsync(command.SessionId, new SessionUpdateCommand
            {
                Metadata = metadata
            });
        });

        await BroadcastSessionUpdatedAsync(command.SessionId);
    }

    /// <summary>
    /// Three guarded steps run in order, and each catch logs the error so the next step still runs.
    /// Because the metadata update and ReportSessionFailureAsync share one try block, a failed
    /// update skips the failure report.
    /// </summary>
    internal async Task HandleCalreroTaskDispatchFailureAsync(CalreroTaskInitialMessageCommand command, Exception exception)
    {
        try
        {
            await UpdateCalreroTaskDispatchLifecycleAsync(command, "failed", exception.Message);
            await ReportSessionFailureAsync(command.SessionId);
        }
        catch (Exception updateException)
        {
            _logger.LogError(
                updateException,
                "Failed to persist CalreroTask dispatch failure metadata for session {SessionId}",
                command.SessionId.Value);
        }

        try
        {
            // Posts a readable failure explanation into the session as a user message, so the
            // conversation records why the task stopped.
            await _serviceProvider.RunInUoWAsync(async (SessionGrainDbService dbService) =>
            {
                await dbService.SendInitializationUserMessageAsync(
                    command.SessionId,
                    BuildCalreroTaskDispatchFailureMessage(command, exception.Message));
            });
        }
        catch (Exception messageException)
        {
            _logger.LogError(
                messageException,
                "Failed to persist CalreroTask dispatch failure feedback message for session {SessionId}",
                command.SessionId.Value);
        }

        try
        {
            // Sends a completion event whose Error text carries a fixed prefix followed by the
            // exception message.
            var feedback = MessageCompletedDto.Create(command.SessionId, 0);
            feedback.Error = "CalreroTask initial dispatch failed: " + exception.Message;
            await _messageService.SendToSessionAsync(
                command.SessionId,
                feedback);
        }
        catch (Exception signalException)
        {
            _logger.LogError(
                signalException,
                "Failed to emit CalreroTask dispatch failure SignalR event for session {SessionId}",
                command.SessionId.Value);
        }
    }

    /// <summary>
    /// Builds markdown text. PromptId shows "(unknown)" when it is null. The repository and
    /// working-directory lines appear only when non-blank. Lines are joined with
    /// Environment.NewLine, so the line endings depend on the platform.
    /// </summary>
    private static string BuildCalreroTaskDispatchFailureMessage(
        CalreroTaskInitialMessageCommand command,
        string error)
    {
        var lines = new List<string>
        {
            "**CalreroTask startup failed**",
            string.Empty,
            "The background initial message did not start, so the CalreroTask session did not continue running.",
            string.Empty,
            "- Status: `failed`",
            "- PromptId: `" + (command.PromptId ?? "(unknown)") + "`"
        };

        if (!string.IsNullOrWhiteSpace(command.RepositoryPath))
        {
            lines.Add("- RepositoryPath: `" + command.RepositoryPath + "`");
        }

        if (!string.IsNullOrWhiteSpace(command.WorkingDirectory))
        {
            lines.Add("- WorkingDirectory: `" + command.WorkingDirectory + "`");
        }

        lines.Add("- Error: " + error);
        lines.Add(string.Empty);
        lines.Add("Check the session metadata for the calreroTaskDispatch lifecycle and retry after fixing the reported error.");

        return string.Join(Environment.NewLine, lines);
    }
}
