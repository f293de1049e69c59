/*
 * Turns buffered executor output into session messages, and falls back to queueing a steer that
 * was not applied. The flush path logs each converted message before yielding it. The fallback
 * path marks the steer record, inserts the message at the queue boundary, saves grain state, then
 * records the steer state and broadcasts a session update.
 */
using Microsoft.Extensions.Logging;
using Orleans.Providers;
using Orleans;
using Orleans.Runtime;
using CalsaBex.Application.Contracts;
using CalsaBex.ClaudeHelper.AI.Mappers;
using CalsaBex.Models;
using CalsaBex.DomainServices;
using CalsaBex.Orleans.Handlers;
using CalsaBex.Orleans.Models;
using CalsaBex.Orleans.State;
using CalsaBex.Telemetry;
using SessionMessageDto = CalsaBex.DomainServices.SessionMessage;

namespace CalsaBex.Orleans;

internal partial class SessionGrain : global::Orleans.Grain, ISessionGrain, IResettableGrain, IExecutorStreamMapper
{
    private async System.Collections.Generic.IAsyncEnumerable<CalsaBex.DomainServices.SessionMessage> FlushPendingExecutorMessagesAsync(
        ExecutorStreamingResponseAggregator aggregator,
        string? providerName,
        string? modelName,
        string debugPlatform,
        CalsaBex.Models.MessageHeroSnapshotDto? heroSnapshot,
        string executionMessageId,
        ExecutorToolWindowTracker toolWindowTracker)
    {
        foreach (var response in aggregator.FlushPending())
        {
            var message = await ProcessExecutorResponseAsync(
                response,
                providerName,
                modelName,
                heroSnapshot,
                executionMessageId,
                toolWindowTracker,
                aggregator.SawTextDeltaInCurrentTurn);
            // Responses that produce no message are skipped without being logged or yielded.
            if (message is null)
            {
                continue;
            }

            // Logging happens before the yield, so each message is logged before the consumer
            // receives it.
            LogExecutorPipelineStage(
                "outbound",
                _state.State.SessionId,
                providerName,
                response.Type,
                ExtractExecutorSubtype(response, message),
                GetContentLengthFromSessionMessage(message),
                aggregator.SawTextDeltaInCurrentTurn);
            yield return message;
        }
    }

    private async Task FallbackSteerToQueueAsync(SessionGrain.SessionSteerRecord record)
    {
        // The record is marked as queued and handled before insertion, so
        // InsertSteerAtQueueBoundary sees the final outcome.
        record.Outcome = SessionSteerOutcome.Queued;
        record.OutcomeHandled = true;

        // The steer's message id is carried as metadata only when the record has one; otherwise no
        // extra metadata is attached.
        Dictionary<string, string>? extraMetadata = record.MessageId is { } messageId
            ? new Dictionary<string, string> { ["steerMessageId"] = messageId.ToString() }
            : null;

        var editedMessage = CalsaBex.Orleans.Models.PendingMessage.EditWithAssociation(
            record.Content,
            CalsaBex.Models.MessageAssociationType.None,
            metadata: extraMetadata);
        // The record's mode is copied onto the message, and the message is flagged as interactive
        // user input.
        editedMessage = editedMessage with { Mode = record.Mode };
        editedMessage = editedMessage with { InteractiveUserInput = true };

        InsertSteerAtQueueBoundary(editedMessage, record);
        // The state is saved before the steer state is set and the broadcast is sent, so listeners
        // are only told about a queue that has already been persisted.
        await _state.WriteStateAsync();
        await SetSteerStateAsync(record, "queued");
        await BroadcastSessionUpdatedAsync(_state.State.SessionId);

        _logger.LogInformation(
            "Steered message of session {SessionId} is queued as the next message",
            _state.State.SessionId.Value);
    }
}
