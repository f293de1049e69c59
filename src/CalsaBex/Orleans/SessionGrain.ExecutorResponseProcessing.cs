/*
 * Turns a session's executor response stream into stored session messages. MapStreamAsync reads
 * envelopes one at a time and carries forward the latest non-blank execution id, provider, model
 * and platform. It sends Claude envelopes, steer outcomes, agent work snapshots and user-question
 * state changes to their own handlers. Every other executor response goes to a batch mapper that
 * shares one aggregator, one text-block index set and one tool window tracker for the whole
 * stream. After the loop it flushes buffered output and then rethrows any failure from reading the
 * stream. ProcessExecutorResponseAsync maps a single response, saves it, advances the block order,
 * writes grain state and reports token usage.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Configuration;
using System.Diagnostics;
using System.Runtime;
using System.Runtime.ExceptionServices;
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using System.Text.Json;
using Orleans.Runtime;
using CalsaBex.Dlc;
using CalsaBex.Models;
using OrleansRuntime = global::Orleans.Runtime;
using CalsaBex.DomainServices;
using CalsaBex.Orleans.Models;

// ReSharper disable once CheckNamespace
namespace CalsaBex.Orleans;

/// <summary>
/// Session Grain implementation with state persistence
/// </summary>
internal partial class SessionGrain : global::Orleans.Grain, ISessionGrain, IResettableGrain, IExecutorStreamMapper
{
    /// <summary>
    /// Process a single raw payload from the downstream executor response stream.
    /// </summary>
    private async Task<CalsaBex.DomainServices.SessionMessage?> ProcessExecutorResponseAsync(
        ExecutorResponse response,
        string? providerName,
        string? modelName,
        CalsaBex.Models.MessageHeroSnapshotDto? heroSnapshot,
        string? executionMessageId,
        ExecutorToolWindowTracker? toolWindowTracker,
        bool sawTextDeltaInCurrentTurn)
    {
        // Read before the try so the catch block can still log the session id.
        var sessionId = _state.State.SessionId;
        try
        {
            var State = _state.State;
            if (response.Type == ExecutorResponseType.ToolCall
                && response.LifecycleStatus is ExecutorToolLifecycleStatus.Completed or ExecutorToolLifecycleStatus.Failed)
            {
                // Telemetry is optional here: if the service is not registered, the tool outcome
                // is not recorded and processing continues.
                var telemetry = ServiceProviderServiceExtensions.GetService<CalsaBex.Telemetry.CalsaBexAIAgentTelemetry>(_serviceProvider);
                if (telemetry != null)
                {
                    // Prefers the grain's current executor type and falls back to the provider
                    // name when no executor type is set.
                    var actorType = State.CurrentExecutorType?.ToString() ?? providerName;
                    // Completed maps to "success" and Failed to "failure"; a missing tool name is
                    // recorded as "tool_call".
                    telemetry.RecordToolOutcome(new CalsaBex.Telemetry.AgentTelemetryContext(actorType, Operation: "tool-call"), response.ToolName ?? "tool_call", response.LifecycleStatus == ExecutorToolLifecycleStatus.Completed ? "success" : "failure");
                }
            }
            // A missing timestamp only logs a warning; the response is still mapped and saved.
            if (response.EventTimestampUtc == default)
            {
                _logger.LogWarning("Executor response of type {ResponseType} for session {SessionId} has no event timestamp; the message time is left unset instead of using the current time",
                    response.Type,
                    sessionId.Value);
            }

            // Use PayloadMapper to convert executor response to session message
            var sessionMessage = MapExecutorResponseToSessionMessage(
                response,
                sessionId,
                providerName,
                modelName,
                toolWindowTracker,
                executionMessageId,
                sawTextDeltaInCurrentTurn);

            // When the mapper produces nothing, the method returns early, so nothing is saved, the
            // block order does not change and no tokens are reported.
            if (sessionMessage == null)
            {
                return null;
            }

            if (response.Type == ExecutorResponseType.Question)
            {
                // Question responses are marked as the pending user question before the hero
                // snapshot is applied and the message is saved.
                StampPendingUserQuestion(sessionMessage);
            }

            CalsaBex.DomainServices.MessagePayloadMapper.ApplyHeroSnapshot(sessionMessage, heroSnapshot);

            LogExecutorPipelineStage(
                "mapping",
                sessionId,
                providerName,
                response.Type,
                ExtractExecutorSubtype(response, sessionMessage),
                GetContentLengthFromSessionMessage(sessionMessage),
                sawTextDeltaInCurrentTurn);

            // The warning fixes subtype "success" and length 0 because the check only passes for a
            // success result with empty content.
            if (ShouldWarnOnExecutorEmptySuccessResult(sessionMessage, sawTextDeltaInCurrentTurn))
            {
                _logger.LogWarning(
                    "Executor result pipeline success message has empty content. sessionId={SessionId} stage={Stage} responseType={ResponseType} subtype={Subtype} contentLength={ContentLength} sawTextDelta={SawTextDelta}",
                    sessionId.Value,
                    "mapping",
                    response.Type,
                    "success",
                    0,
                    sawTextDeltaInCurrentTurn);
            }

            // Persist message via DBService within a UnitOfWork
            await ServiceProviderExtensions.RunInUoWAsync<SessionGrainDbService>(_serviceProvider, async dbService =>
            {
                // The save runs inside a unit of work that is opened through the service provider
                // for this single message.
                await dbService.SaveStructuredMessageAsync(sessionMessage);
            });

            LogExecutorPipelineStage(
                "persistence",
                sessionId,
                providerName,
                response.Type,
                ExtractExecutorSubtype(response, sessionMessage),
                GetContentLengthFromSessionMessage(sessionMessage),
                sawTextDeltaInCurrentTurn);

            // Record content block order for recording-based rebuild
            State.NextBlockOrder += sessionMessage.ContentBlocks.Count;

            // Persist recording state to Orleans storage
            await _state.WriteStateAsync();

            // Track token usage from executor responses
            if (response?.PromptTokens > 0 || response?.CompletionTokens > 0)
            {
                // Split prompt tokens into cached and processed parts
                var cachedPromptTokens = Math.Max(0, response.CachedPromptTokens);
                // Cached tokens are taken out of the prompt count and the result is clamped at
                // zero. For example, 1000 prompt tokens with 300 cached gives 700 processed; if
                // 1200 are reported as cached, processed becomes 0.
                var processedPromptTokens = Math.Max(0, response.PromptTokens - cachedPromptTokens);

                ReportTokenUsageAsync(
                    processedPromptTokens,
                    cachedPromptTokens,
                    response.CompletionTokens);
            }

            return sessionMessage;
        }
        catch (Exception ex)
        {
            // Any failure ends here, including one from mapping, the database save or the state
            // write, and the caller gets null.
            _logger.LogError(ex, "Error processing executor response for session {SessionId}", sessionId.Value);
            return null;
        }
    }

    public async IAsyncEnumerable<CalsaBex.DomainServices.SessionMessage> MapStreamAsync(
        IAsyncEnumerable<ExecutorStreamEnvelope> responseStream,
        CalsaBex.Models.MessageHeroSnapshotDto? heroSnapshot,
        [EnumeratorCancellation] CancellationToken cancellationToken)
    {
        // These grain fields hold Claude state per stream, so they are reset before the first
        // envelope to keep the previous stream's tool identities and text flag from carrying over.
        _claudeToolIdentities.Clear();
        _claudeTurnHasAssistantText = false;
        // Shared across all batches in this stream so that a text block index is emitted only
        // once; comparison is ordinal.
        var emittedExplicitTextBlockIndices = new HashSet<string>(StringComparer.Ordinal);
        // Buffers streaming text until the flush threshold is reached; whatever is still buffered
        // is drained after the loop.
        var streamAggregator = new ExecutorStreamingResponseAggregator(StreamingTextFlushThreshold);
        var toolWindowTracker = new ExecutorToolWindowTracker();
        string? currentExecutionMessageId = null;
        // These defaults apply until an envelope supplies a non-blank provider, model or platform.
        string currentProviderName = "codex";
        string currentModelName = "codex-cli";
        string currentDebugPlatform = "openai";
        // Holds any exception raised while reading the stream, not only cancellations, so it can
        // be rethrown after the flush.
        ExceptionDispatchInfo? pendingTokenLimitFailure = null;
        // The enumerator is disposed when iteration ends, including when the consumer stops early.
        await using var enumerator = responseStream.GetAsyncEnumerator(cancellationToken);

        while (true)
        {
            bool moveNext;
            try
            {
                // Only MoveNextAsync sits in the try, because C# does not allow yield return
                // inside a try that has a catch. Catching here lets the loop exit normally so
                // buffered output is still flushed.
                moveNext = await enumerator.MoveNextAsync();
            }
            catch (OperationCanceledException cancellationEx)
            {
                // Cancellation is captured like any other error and is rethrown only after the
                // flush.
                pendingTokenLimitFailure = ExceptionDispatchInfo.Capture(cancellationEx);
                break;
            }
            catch (Exception ex)
            {
                pendingTokenLimitFailure = ExceptionDispatchInfo.Capture(ex);
                break;
            }

            if (!moveNext)
            {
                break;
            }

            var envelope = enumerator.Current;
            // A blank id keeps the previous id, so later envelopes without one stay tied to the
            // last known execution.
            currentExecutionMessageId = string.IsNullOrWhiteSpace(envelope.ExecutionMessageId)
                ? currentExecutionMessageId
                : envelope.ExecutionMessageId;

            if (envelope.Kind == ExecutorStreamEnvelopeKind.Claude)
            {
                // A Claude response handled as a steer is consumed here and is not mapped into a
                // message.
                if (envelope.ClaudeResponse is not null
                    && await TryHandleSteerResponseAsync(envelope.ClaudeResponse))
                {
                    continue;
                }

                if (envelope.ClaudeResponse is not null)
                {
                    var claudeMessage = await ProcessClaudeResponseAsync(
                        envelope.ClaudeResponse,
                        heroSnapshot,
                        currentExecutionMessageId);
                    if (claudeMessage is not null)
                    {
                        yield return claudeMessage;
                    }
                }

                // Claude envelopes never reach the executor path and do not update provider, model
                // or platform.
                continue;
            }

            if (envelope.ExecutorResponse is null)
            {
                continue;
            }

            if (envelope.ExecutorResponse.Type == ExecutorResponseType.SteerOutcome)
            {
                // The handler's result is ignored because steer outcomes never become messages.
                await TryHandleSteerResponseAsync(envelope.ExecutorResponse);
                continue;
            }

            if (envelope.ExecutorResponse.Type == ExecutorResponseType.AgentWorkSnapshot)
            {
                await HandleAgentWorkSnapshotAsync(
                    envelope.ExecutorResponse.AgentWorkSnapshot,
                    envelope.ProviderName);
                continue;
            }

            if (IsUserQuestionStateChange(envelope.ExecutorResponse))
            {
                // The null-forgiving operator relies on IsUserQuestionStateChange returning true
                // only when UserQuestion is set.
                await HandleUserQuestionStateChangeAsync(envelope.ExecutorResponse.UserQuestion!);
                continue;
            }

            // These are updated only after the special cases above, so those envelopes never
            // change the names used for mapping.
            currentProviderName = string.IsNullOrWhiteSpace(envelope.ProviderName) ? currentProviderName : envelope.ProviderName;
            currentModelName = string.IsNullOrWhiteSpace(envelope.ModelName) ? currentModelName : envelope.ModelName;
            currentDebugPlatform = string.IsNullOrWhiteSpace(envelope.DebugPlatform) ? currentDebugPlatform : envelope.DebugPlatform;

            // A single executor response can yield zero, one or several messages, depending on
            // what the aggregator releases.
            await foreach (var sessionMessage in MapExecutorResponseBatchAsync(
                envelope.ExecutorResponse,
                currentProviderName,
                currentModelName,
                currentDebugPlatform,
                heroSnapshot,
                currentExecutionMessageId,
                streamAggregator,
                emittedExplicitTextBlockIndices,
                toolWindowTracker))
            {
                yield return sessionMessage;
            }
        }

        // Runs both when the stream ends and after a captured failure, so buffered text and open
        // tool windows are still emitted.
        await foreach (var sessionMessage in FlushPendingExecutorMessagesAsync(
            streamAggregator,
            currentProviderName,
            currentModelName,
            currentDebugPlatform,
            heroSnapshot,
            currentExecutionMessageId,
            toolWindowTracker))
        {
            yield return sessionMessage;
        }

        // The exception is rethrown with its original stack trace, and only after every flushed
        // message has been yielded; if no failure occurred, nothing happens.
        pendingTokenLimitFailure?.Throw();
    }
}
