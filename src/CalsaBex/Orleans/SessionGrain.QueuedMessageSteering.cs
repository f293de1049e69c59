/*
 * Moves a queued session message into the active run as a steer. It checks the queue slot against
 * an execution id, removes the message from persisted pending state, records a steer entry and
 * tries to deliver it to the executor. If delivery fails, the message goes back into its old slot,
 * tagged with the created message id, and the steer is marked queued. Also declares
 * title-optimization records, a parse-failure exception and a pass-through image resolver.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Orleans;
using CalsaBex.Application.DTOs;
using CalsaBex.DomainServices;
using CalsaBex.Models;
using CalsaBex.Orleans.Models;
using Volo.Abp.Domain.Services;
using SessionId = CalsaBex.Models.SessionId;

namespace CalsaBex.Orleans;

/// <summary>
/// Orleans Grain implementation for session state management.
/// Inherits from Grain to access WriteStateAsync.
/// </summary>
internal partial class SessionGrain : Grain, ISessionGrain, IResettableGrain, IExecutorStreamMapper
{
    public async Task<SessionSteerOutcome> SteerQueuedMessageAsync(int queueIndex, string? executionMessageId)
    {
        await EnsureStateInitializedAsync();

        var pendingMessages = _state.State.PendingMessages.ToList();
        // Both the index and the execution id must match. If the queue shifted, a stale index
        // returns NotFound instead of steering a different message.
        if (queueIndex < 0
            || queueIndex >= pendingMessages.Count
            || executionMessageId == null
            || !string.Equals(pendingMessages[queueIndex].ExecutionMessageId, executionMessageId, StringComparison.Ordinal))
        {
            return SessionSteerOutcome.NotFound;
        }

        var pendingMessage = pendingMessages[queueIndex];
        if (!SessionSteerEligibility.CanSteer(pendingMessage))
            return SessionSteerOutcome.NotSteerable;

        // The run is captured once, so the eligibility check and both ExecutorType reads use the
        // same snapshot.
        var activeRun = _activeRun;
        if (!CanTakeSteerNow(activeRun))
            return SessionSteerOutcome.Queued;

        // The message just ahead of the steered one is kept as its queue boundary; at the head of
        // the queue this is null.
        PendingMessage? queueBoundaryMessage = queueIndex != 0
            ? pendingMessages[queueIndex - 1]
            : null;

        // The removal is persisted before delivery, so the message is out of the stored queue
        // while delivery is in progress.
        pendingMessages.RemoveAt(queueIndex);
        RebuildPendingMessages(pendingMessages);
        await _state.WriteStateAsync();

        var steerId = Guid.NewGuid().ToString("N");
        // Every steer takes the next value of the grain-wide counter, so later steers get higher
        // QueueOrder values.
        var steerRecord = new SessionSteerRecord
        {
            Content = pendingMessage.Message,
            Mode = pendingMessage.Mode,
            QueueBoundaryMessage = queueBoundaryMessage,
            QueueOrder = ++_nextSteerOrder
        };
        _steerRecords[steerId] = steerRecord;

        SessionMessage steerMessage = await CreateSteerMessageAsync(
            pendingMessage.Message,
            pendingMessage.Mode,
            activeRun.ExecutorType!.Value);
        steerRecord.MessageId = steerMessage.Id;

        if (await TryDeliverSteerAsync(activeRun.ExecutorType!.Value, steerId, pendingMessage.Message))
        {
            // ??= keeps any outcome already set on the record during delivery and only otherwise
            // uses Steered.
            var outcome = steerRecord.Outcome ??= SessionSteerOutcome.Steered;
            await BroadcastSessionUpdatedAsync(_state.State.SessionId);
            return outcome;
        }

        var restoredMessages = pendingMessages.ToList();
        var restoredMessage = pendingMessage;
        // The requeued entry carries the id of the session message already created for it in its
        // metadata.
        restoredMessage = restoredMessage with { Metadata = WithPersistedMessageId(pendingMessage.Metadata, steerMessage.Id) };
        // For example, removing index 2 from three messages leaves two, so inserting at 2 puts it
        // back at the end.
        restoredMessages.Insert(Math.Min(queueIndex, restoredMessages.Count), restoredMessage);
        RebuildPendingMessages(restoredMessages);
        await _state.WriteStateAsync();

        await SetSteerStateAsync(steerRecord, "queued");
        await BroadcastSessionUpdatedAsync(_state.State.SessionId);

        steerRecord.Outcome = SessionSteerOutcome.Queued;
        // Marks the queued outcome as already dealt with here.
        steerRecord.OutcomeHandled = true;
        return SessionSteerOutcome.Queued;
    }
}

internal sealed record ConversationTitleOptimizationDispatchPlan(
    SessionId SessionId,
    string CurrentTitle,
    string FirstUserMessage);

internal readonly record struct ConversationTitleOptimizationApplyResult(
    bool PersistedWithoutChanges,
    bool Applied);

internal sealed class ClaudeResponseParseFailureException : Exception
{
    public ClaudeResponseParseFailureException(string userMessage, Exception innerException)
        : base(userMessage, innerException)
    {
    }

    /// <summary>
    /// Returns the base Message, which is the userMessage passed to the constructor.
    /// </summary>
    public string UserMessage => Message;
}

[AutoConstructor]
internal partial class SessionGrainChatImagesDbService : DomainService
{
    private readonly IImagesDomainService _imagesDomainService;

    internal Task<ResolvedSessionImageDto> ResolveImageReferenceAsync(string sessionId, string imageId)
    {
        return _imagesDomainService.ResolveImageReferenceAsync(sessionId, imageId);
    }
}
