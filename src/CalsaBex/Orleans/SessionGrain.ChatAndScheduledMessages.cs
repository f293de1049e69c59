/*
 * Runs a session's queued work on a timer and keeps its scheduled messages until they are due.
 * Each timer tick drains the persisted pending queue one message at a time: it loads the session,
 * picks the runtime component for its type and hands the message over. A message that fails before
 * the component marks it activated is either pushed back to the head with backoff or recorded as
 * failed on the session. Scheduled messages live in grain state under a shared lock, an external
 * registrar is told the earliest due time, and due messages are released through the regular chat
 * send path. Most changes are followed by a session-updated broadcast.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Orleans;
using Orleans.Runtime;
using CalsaBex.ClaudeHelper.AI;
using CalsaBex.ClaudeHelper.AI.Models;
using CalsaBex.ClaudeHelper.AI.Providers;
using CalsaBex.Dlc;
using CalsaBex.Models;
using CalsaBex.Orleans.Models;
using CalsaBex.SignalR;
using Microsoft.Extensions.DependencyInjection;
using CalsaBex.Application.Contracts.Localization;

namespace CalsaBex.Orleans;

internal partial class SessionGrain : Grain, ISessionGrain, IResettableGrain, IExecutorStreamMapper
{
    /// <summary>
    /// Returns the normalized stage-to-executor map, after any legacy executor fields have been
    /// cleaned up and persisted, so callers never see the legacy form.
    /// </summary>
    public async Task<Dictionary<string, StageExecutorInfo>> GetAllStageExecutorsAsync()
    {
        await EnsureStateInitializedAsync();
        await PersistCanonicalExecutorStateIfNeededAsync();
        return SessionExecutorSelectionResolver.NormalizeStageExecutorMap(_state.State.StageExecutorMapByStageKey);
    }

    /// <summary>
    /// Same sequence as the executor map: initialize state, persist any legacy cleanup, then return
    /// the normalized hero selections per stage key.
    /// </summary>
    public async Task<Dictionary<string, StageHeroSelectionDto>> GetAllStageHeroSelectionsAsync()
    {
        await EnsureStateInitializedAsync();
        await PersistCanonicalExecutorStateIfNeededAsync();
        return SessionExecutorSelectionResolver.NormalizeStageHeroSelectionMap(_state.State.StageHeroSelectionMapByStageKey);
    }

    public async Task<ChatHeroSummaryDto?> GetChatHeroAsync()
    {
        return await ChatSessionComponent.GetChatHeroAsync();
    }

    public async Task SetChatHeroAsync(ChatHeroSummaryDto? chatHero)
    {
        await ChatSessionComponent.SetChatHeroAsync(chatHero);
    }

    /// <summary>
    /// Writes state only when the cleanup reports that it changed something, so reads of
    /// already-canonical state cost no storage write.
    /// </summary>
    internal async Task PersistCanonicalExecutorStateIfNeededAsync()
    {
        if (!SessionExecutorSelectionResolver.CleanupLegacyExecutorState(_state.State))
            return;

        await _state.WriteStateAsync();
    }

    /// <summary>
    /// Picks the model label shown for a run. For a chat session the hero's secondary model label
    /// wins, and without a hero the executor type name is used (for example GitHubCopilot). Every
    /// other session type gets null.
    /// </summary>
    private static string? ResolveRuntimeModelLabel(
        SessionType sessionType,
        ChatHeroSummaryDto? chatHero,
        AIProviderType? resolvedChatExecutorType)
    {
        return sessionType switch
        {
            SessionType.Chat => chatHero is not null
                ? chatHero.SecondaryModelLabel
                : resolvedChatExecutorType?.ToString(),
            _ => null
        };
    }

    private async Task Callback(CancellationToken token)
    {
        await EnsureStateInitializedAsync(token);
        // State writes in this tick use CancellationToken.None, so the timer token can cancel only
        // state initialization and never a half-finished write of the processing flags.
        var processingToken = CancellationToken.None;
        var callbackStartedAtUtc = DateTimeOffset.UtcNow;
        var processedMessages = 0;
        var sessionId = _state.State.SessionId;
        var initialQueueDepth = _state.State.PendingMessages.Count;

        // The processing flags are set and persisted only when there is something to drain. The
        // ??= keeps the start time of a run that is already marked as processing.
        if (_state.State.PendingMessages.Count > 0)
        {
            _logger.LogDebug(
                "Session {SessionId} timer tick started with {QueueDepth} pending messages",
                sessionId.Value,
                initialQueueDepth);
            _state.State.IsProcessing = true;
            _state.State.ProcessingStartedAt ??= DateTime.UtcNow;
            await _state.WriteStateAsync(processingToken);
        }

        try
        {
            while (_state.State.PendingMessages.TryDequeue(out var message))
            {
                // Reset for each message, so the exception filter below applies to this message
                // alone. The runtime sets it through MarkPendingHeadActivatedAsync once it has
                // taken ownership.
                _pendingHeadActivated = false;

                if (message.Message == LegacyWorkspaceArchiveMarker)
                {
                    // Leftover from the removed workspace-archive feature: drop it and continue.
                    _logger.LogWarning(
                        "Skipping legacy workspace archive marker for session {SessionId}",
                        sessionId.Value);
                    continue;
                }

                // A message carrying retry state is held until its next-attempt time. Because it
                // is pushed back to the head, later messages cannot overtake it, and the whole
                // queue waits for it.
                var retryAfterUtc = PendingDispatchRetryPolicy.GetNextAttemptAtUtc(message);
                if (retryAfterUtc.HasValue && retryAfterUtc.Value > DateTime.UtcNow)
                {
                    // Not yet due: push it back to the head so it stays first, then stop this tick.
                    PushPendingHead(message);
                    // Returning from inside the try still runs the finally block, which clears the
                    // processing flags and persists the queue with the message restored.
                    return;
                }

                processedMessages++;

                _logger.LogDebug(
                    "Processing message for session {SessionId} with mode {Mode}: {Message}",
                    sessionId.Value,
                    message.Mode,
                    message.Message);

                try
                {
                    // The session row is loaded in its own unit of work for each message, so a
                    // type change between messages is picked up. The route cache is refreshed with
                    // that type.
                    var session = await _serviceProvider.RunInUoWAsync(async (SessionGrainDbService dbService) =>
                        await dbService.SessionGrainGetAsync(sessionId));
                    SessionRouteCache.Remember(session.Id, session.Type);
                    var component = GetRuntimeComponent(session.Type);
                    await component.HandlePendingMessageAsync(session, message, message, processingToken);
                }
                catch (Exception ex) when (!(ex is OperationCanceledException) && !_pendingHeadActivated)
                {
                    // Activation failed before the runtime took over the message: re-queue it with
                    // bounded backoff when the failure is retryable, otherwise mark it as failed.
                    var keepAlive = await HandlePendingMessageFailureAsync(sessionId, message, ex);

                    // False means the message was re-queued with a future retry time. Stopping
                    // here avoids dequeuing it again at once. A permanent failure continues with
                    // the next message.
                    if (!keepAlive)
                        break;
                }
            }
        }
        finally
        {
            _state.State.IsProcessing = false;
            _state.State.ProcessingStartedAt = null;
            await _state.WriteStateAsync(processingToken);

            // Idle ticks write no log entry. Remaining depth is read after the loop, so it
            // includes any message pushed back for retry.
            if (initialQueueDepth > 0 || processedMessages > 0)
            {
                var elapsed = DateTimeOffset.UtcNow - callbackStartedAtUtc;
                _logger.LogDebug(
                    "Session {SessionId} timer tick finished: processed {ProcessedMessages}, remaining {RemainingQueueDepth}, elapsedSeconds {ElapsedSeconds}",
                    sessionId.Value,
                    processedMessages,
                    _state.State.PendingMessages.Count,
                    (int)elapsed.TotalSeconds);
            }
        }
    }

    /// <summary>
    /// Returns false when the message was re-queued for a later retry and processing should stop
    /// for this tick, true when it has been permanently failed and processing can go on.
    /// </summary>
    private async Task<bool> HandlePendingMessageFailureAsync(
        SessionId sessionId,
        PendingMessage message,
        Exception exception)
    {
        // The attempt count lives on the message itself. For example, a message with 3 recorded
        // attempts becomes attempt 4 and is re-queued if retryable, while one with 4 becomes
        // attempt 5 and is marked failed.
        var attempts = PendingDispatchRetryPolicy.GetAttempts(message) + 1;
        var retryable = PendingDispatchRetryPolicy.IsRetryable(exception);

        if (retryable && attempts < 5)
        {
            var delay = PendingDispatchRetryPolicy.GetBackoff(attempts);
            // The copy carries the new attempt count and its next-attempt time, which the timer
            // loop checks before dispatching it again.
            PushPendingHead(PendingDispatchRetryPolicy.WithRetryState(
                message,
                attempts,
                DateTime.UtcNow + delay));

            // Persist the re-queued message immediately.
            await _state.WriteStateAsync(CancellationToken.None);

            _logger.LogWarning(
                exception,
                "Session {SessionId} activation hit lock contention (attempt {Attempt} of {MaxAttempts}); retrying in {DelaySeconds}s",
                sessionId.Value,
                attempts,
                5,
                delay.TotalSeconds);
            return false;
        }

        // The reason text is stored on the session and sent to clients, so it tells exhausted
        // retries apart from errors that were never retryable.
        var reason = retryable
            ? $"Activation failed after {attempts} attempts due to database lock contention: {exception.Message}"
            : $"Activation failed with a non-retryable error: {exception.Message}";

        _logger.LogError(
            exception,
            "Session {SessionId} message dropped after failed activation: {Reason}",
            sessionId.Value,
            reason);

        await MarkPendingDispatchFailedAsync(sessionId, reason, attempts);
        return true;
    }

    /// <summary>
    /// Refuses a run for an executor that is no longer supported and reports the failure.
    /// </summary>
    private async Task RefuseRetiredExecutorRunAsync(
        SessionId sessionId,
        AIProviderType executorType)
    {
        _logger.LogWarning(
            "Session {SessionId} run refused: executor {ExecutorType} is no longer supported",
            sessionId.Value,
            executorType);

        // The user-facing reason is localized for the session's locale. Zero attempts is recorded
        // because no dispatch was tried.
        var reason = SessionUserMessages.RetiredExecutorNoLongerSupported(
            await ResolveUserMessageLocaleAsync(),
            executorType.ToStringValue());

        await MarkPendingDispatchFailedAsync(sessionId, reason, 0);
    }

    /// <summary>
    /// Two independent try blocks are used so that a failure to store the metadata does not stop
    /// the client from getting the failure event, and the reverse. Errors in both are only logged,
    /// never thrown to the caller.
    /// </summary>
    private async Task MarkPendingDispatchFailedAsync(SessionId sessionId, string reason, int attempts)
    {
        try
        {
            await _serviceProvider.RunInUoWAsync(async (SessionGrainDbService dbService) =>
            {
                var session = await dbService.SessionGrainGetAsync(sessionId);
                // The failure is upserted into the existing session metadata, keeping other keys,
                // and stamped with the current UTC time.
                var metadata = PendingDispatchFailureMetadata.Upsert(
                    session.Metadata,
                    reason,
                    attempts,
                    DateTime.UtcNow);
                await dbService.UpdateSessionAsync(sessionId, new SessionUpdateCommand
                {
                    Metadata = metadata
                });
            });

            await BroadcastSessionUpdatedAsync(sessionId);
        }
        catch (Exception dbException)
        {
            _logger.LogError(
                dbException,
                "Failed to persist pending dispatch failure metadata for session {SessionId}",
                sessionId.Value);
        }

        try
        {
            // A completion event with zero and an Error field tells listeners the run ended
            // without output.
            var failedDto = MessageCompletedDto.Create(sessionId, 0);
            failedDto.Error = reason;
            await _messageService.SendToSessionAsync(sessionId, failedDto);
        }
        catch (Exception sendException)
        {
            _logger.LogError(
                sendException,
                "Failed to emit pending dispatch failure event for session {SessionId}",
                sessionId.Value);
        }
    }

    /// <summary>
    /// Called by the runtime once it owns the head message. From then on the Callback filter no
    /// longer catches its failures, so the message is neither retried nor marked failed by the
    /// timer.
    /// </summary>
    private async Task MarkPendingHeadActivatedAsync()
    {
        _pendingHeadActivated = true;
        await _state.WriteStateAsync(CancellationToken.None);
    }

    /// <summary>
    /// The queue can only add at the tail, so the head is rebuilt: snapshot, clear, add the
    /// message, then add the rest back. For example [B, C] with A pushed becomes [A, B, C]. Nothing
    /// is persisted here, so callers write state themselves.
    /// </summary>
    private void PushPendingHead(PendingMessage message)
    {
        var current = _state.State.PendingMessages.ToList();
        _state.State.PendingMessages.Clear();
        _state.State.PendingMessages.Enqueue(message);

        foreach (var pending in current)
        {
            _state.State.PendingMessages.Enqueue(pending);
        }
    }

    public async Task SendChatMessageAsync(
        string content,
        MessageMode mode,
        Dictionary<string, string>? metadata = null)
    {
        // The component is resolved from the session's current type on each call, so the same
        // entry point serves every session type.
        var component = await ResolveCurrentRuntimeComponentAsync();
        await component.SendChatMessageAsync(content, mode, metadata);
    }

    public async Task SendInteractiveChatMessageAsync(
        string content,
        MessageMode mode,
        Dictionary<string, string>? metadata = null)
    {
        var component = await ResolveCurrentRuntimeComponentAsync();
        // Only chat sessions run the Copilot fusion check. It is awaited before anything is
        // queued, so if it throws the message is not sent.
        if (component.SessionType == SessionType.Chat)
        {
            await EnsureChatFusionRequestCanBeQueuedAsync(content, mode, metadata);
        }

        await component.SendChatMessageAsync(content, mode, metadata, interactiveUserInput: true);
    }

    private async Task EnsureChatFusionRequestCanBeQueuedAsync(
        string content,
        MessageMode mode,
        Dictionary<string, string>? metadata)
    {
        // A throwaway pending message in the matching mode is built only to resolve which hero and
        // executor this content would run on.
        var pendingMessage = mode == MessageMode.Edit
            ? PendingMessage.EditWithAssociation(content, MessageAssociationType.None, metadata: metadata)
            : PendingMessage.ReadonlyWithAssociation(content, MessageAssociationType.None, metadata: metadata);
        var resolvedHero = await ResolveChatHeroExecutionContextAsync(pendingMessage, CancellationToken.None);
        // Returns early unless the resolved executor is GitHubCopilot and the loaded hero's
        // provider is the Copilot provider. Otherwise no check applies.
        if (resolvedHero is not { ExecutorType: AIProviderType.GitHubCopilot })
        {
            return;
        }

        var loadedHero = await _serviceProvider.ResolveHeroProviderAsync(resolvedHero.Value.HeroId);
        if (loadedHero?.Provider is not CopilotAIProvider copilotProvider)
        {
            return;
        }

        // The request carries only the hero id and a fixed probe prompt. It is not a real run,
        // only a check that the provider will accept queued work.
        await copilotProvider.EnsureFusionRequestCanBeQueuedAsync(
            new AIRequest
            {
                Prompt = "copilot fusion ingress check",
                CessionId = null,
                HeroId = resolvedHero.Value.HeroId
            },
            operationName: "send message");
    }

    // Scheduled messages: due messages are released through the regular send path.

    /// <summary>
    /// Time source for scheduling; falls back to the system clock when none is registered.
    /// </summary>
    private TimeProvider ScheduleClock =>
        Services.GetService<TimeProvider>() ?? TimeProvider.System;

    /// <summary>
    /// Resolved from the grain's services on each access. The fallback instance lets scheduling
    /// work when no registrar is registered.
    /// </summary>
    private IScheduledMessageDispatchRegistrar ScheduledMessageDispatch =>
        Services.GetService<IScheduledMessageDispatchRegistrar>()
        ?? NoScheduledMessageDispatchRegistrar.Instance;

    public async Task<ScheduledMessageSummary> ScheduleChatMessageAsync(ScheduleChatMessageCommand command)
    {
        await EnsureStateInitializedAsync();
        var sessionId = _state.State.SessionId;
        var now = ScheduleClock.GetUtcNow().UtcDateTime;

        // Validation and insertion share one lock, so the count passed to the limit check cannot
        // change before the message is added.
        await _scheduledMessagesLock.WaitAsync();
        ScheduledMessage message;
        try
        {
            var violation = ScheduledMessagePolicy.Validate(
                command.Content,
                ScheduledMessagePolicy.HasImageReferences(command.Metadata),
                command.DueAtUtc,
                now,
                _state.State.ScheduledMessages.Count);
            if (violation is not null)
            {
                // The violation name becomes part of the error code, and the readable text comes
                // from DescribeScheduleViolation. Nothing is stored or registered when validation
                // fails.
                throw new Volo.Abp.BusinessException(
                        $"PCode.Session.ScheduledMessage.{violation}",
                        DescribeScheduleViolation(violation.Value),
                        logLevel: LogLevel.Warning)
                    .WithData("SessionId", sessionId.Value)
                    .WithData("DueAtUtc", command.DueAtUtc.ToString("O"));
            }

            // Metadata is copied into a new dictionary, so later changes to the command's
            // dictionary do not reach the stored message.
            message = new ScheduledMessage
            {
                Id = Guid.NewGuid(),
                Content = command.Content,
                Mode = command.Mode,
                Metadata = command.Metadata == null ? null : new Dictionary<string, string>(command.Metadata),
                InteractiveUserInput = command.InteractiveUserInput,
                DueAtUtc = command.DueAtUtc,
                CreatedAt = now
            };
            // The due time is registered before the message is added. If registration throws,
            // state is untouched and the call fails.
            await ScheduledMessageDispatch.RegisterAsync(sessionId, message.DueAtUtc);
            _state.State.ScheduledMessages.Add(message);
            await _state.WriteStateAsync();
        }
        finally
        {
            _scheduledMessagesLock.Release();
        }

        _logger.LogDebug(
            "Scheduled message {ScheduledMessageId} for session {SessionId} due at {DueAtUtc}",
            message.Id,
            sessionId.Value,
            message.DueAtUtc);
        // The broadcast and the returned summary happen after the lock is released, so clients are
        // not notified while the lock is held.
        await BroadcastSessionUpdatedAsync(sessionId);
        return ToScheduledMessageSummary(message);
    }

    public async Task<bool> CancelScheduledMessageAsync(Guid scheduledMessageId)
    {
        await EnsureStateInitializedAsync();
        var sessionId = _state.State.SessionId;

        await _scheduledMessagesLock.WaitAsync();
        bool removed;
        try
        {
            // RemoveAll returns how many entries matched, so an unknown id yields false, and state
            // is written only when something was actually removed.
            removed = _state.State.ScheduledMessages.RemoveAll(message => message.Id == scheduledMessageId) > 0;
            if (removed)
            {
                await _state.WriteStateAsync();
            }
        }
        finally
        {
            _scheduledMessagesLock.Release();
        }

        if (!removed)
        {
            _logger.LogDebug(
                "Scheduled message {ScheduledMessageId} was not found for session {SessionId}; nothing cancelled",
                scheduledMessageId,
                sessionId.Value);
            return false;
        }

        _logger.LogDebug(
            "Cancelled scheduled message {ScheduledMessageId} for session {SessionId}",
            scheduledMessageId,
            sessionId.Value);
        await BroadcastSessionUpdatedAsync(sessionId);
        return true;
    }

    public async Task<DateTime?> ReleaseDueScheduledMessagesAsync()
    {
        await EnsureStateInitializedAsync();
        var sessionId = _state.State.SessionId;
        int releasedCount = 0;

        await _scheduledMessagesLock.WaitAsync();
        try
        {
            var now = ScheduleClock.GetUtcNow().UtcDateTime;
            // Due messages are sent in due-time order, with creation time breaking ties. Two
            // messages due at the same instant go out in the order they were scheduled.
            var due = _state.State.ScheduledMessages
                .Where(message => message.DueAtUtc <= now)
                .OrderBy(message => message.DueAtUtc)
                .ThenBy(message => message.CreatedAt)
                .ToList();

            if (due.Count > 0)
            {
                // The component is resolved once and reused for every due message in this call.
                var component = await ResolveCurrentRuntimeComponentAsync();
                foreach (var message in due)
                {
                    // Each message leaves the scheduled list before it is sent, so a send that
                    // writes grain state persists the list without it.
                    _state.State.ScheduledMessages.RemoveAll(scheduled => scheduled.Id == message.Id);
                    try
                    {
                        await component.SendChatMessageAsync(
                            message.Content,
                            message.Mode,
                            message.Metadata,
                            message.InteractiveUserInput);
                    }
                    catch (Exception exception)
                    {
                        _logger.LogWarning(
                            exception,
                            "Releasing scheduled message {ScheduledMessageId} for session {SessionId} failed; it stays scheduled",
                            message.Id,
                            sessionId.Value);
                        // On a failed send the message is added back, then persisted state is
                        // re-read, which replaces the in-memory list with the last written one.
                        // The exception is rethrown, so later due messages wait for the next call.
                        _state.State.ScheduledMessages.Add(message);
                        await _state.ReadStateAsync();
                        throw;
                    }

                    releasedCount++;
                    _logger.LogDebug(
                        "Released scheduled message {ScheduledMessageId} for session {SessionId} into the queue",
                        message.Id,
                        sessionId.Value);
                }
            }

            // Returns the earliest remaining due time, or null when nothing is left, so the caller
            // knows when to call again.
            return _state.State.ScheduledMessages.Count == 0
                ? null
                : _state.State.ScheduledMessages.Min(message => message.DueAtUtc);
        }
        finally
        {
            _scheduledMessagesLock.Release();
            // Broadcast only if a message actually moved into the queue
            if (releasedCount > 0)
            {
                await BroadcastSessionUpdatedAsync(sessionId);
            }
        }
    }

    public Task<ScheduledMessagesSummary> GetScheduledSummaryAsync()
    {
        return Task.FromResult(BuildScheduledSummary());
    }

    /// <summary>
    /// An archived session always reports zero, whatever is still stored. Otherwise the count and
    /// the earliest due time come from the live list.
    /// </summary>
    internal ScheduledMessagesSummary BuildScheduledSummary(bool archived = false)
    {
        var due = _state.State.ScheduledMessages;
        if (archived || due.Count == 0)
        {
            return new ScheduledMessagesSummary { Count = 0, NextDueAtUtc = null };
        }

        return new ScheduledMessagesSummary
        {
            Count = due.Count,
            NextDueAtUtc = due.Min(message => message.DueAtUtc)
        };
    }

    /// <summary>
    /// Restores the external due-time registration from persisted state, which the log text ties to
    /// activation. Only the earliest due time is registered, since that is when a release is needed
    /// next.
    /// </summary>
    internal async Task ReRegisterEarliestScheduledDueAsync()
    {
        DateTime? dueAtUtc;
        await _scheduledMessagesLock.WaitAsync();
        try
        {
            dueAtUtc = _state.State.ScheduledMessages.Count != 0
                ? _state.State.ScheduledMessages.Min(message => message.DueAtUtc)
                : null;
        }
        finally
        {
            _scheduledMessagesLock.Release();
        }

        // No scheduled messages means nothing to register, so the registrar is not called.
        if (dueAtUtc is not DateTime schedulePlanner)
        {
            return;
        }

        // Registration failures are logged and swallowed, so they never fail the caller.
        try
        {
            await ScheduledMessageDispatch.RegisterAsync(_state.State.SessionId, schedulePlanner);
        }
        catch (Exception exception)
        {
            _logger.LogWarning(
                exception,
                "Scheduled message hint for session {SessionId} could not be re-registered on activation.",
                _state.State.SessionId.Value);
        }
    }

    /// <summary>
    /// Drops all unreleased scheduled messages and removes the external dispatch hint.
    /// </summary>
    internal async Task DiscardScheduledMessagesAsync()
    {
        await EnsureStateInitializedAsync();
        var sessionId = _state.State.SessionId;
        var discarded = 0;

        await _scheduledMessagesLock.WaitAsync();
        try
        {
            discarded = _state.State.ScheduledMessages.Count;
            if (discarded > 0)
            {
                _state.State.ScheduledMessages.Clear();
                await _state.WriteStateAsync();
            }
        }
        finally
        {
            _scheduledMessagesLock.Release();
        }

        // Unregistration runs even when nothing was discarded, so the registrar never keeps a due
        // time for an empty list.
        await ScheduledMessageDispatch.UnregisterAsync(sessionId);

        if (discarded > 0)
        {
            _logger.LogDebug(
                "Discarded {Count} scheduled messages for session {SessionId}",
                discarded,
                sessionId.Value);
            await BroadcastSessionUpdatedAsync(sessionId);
        }
    }

    private static ScheduledMessageSummary ToScheduledMessageSummary(ScheduledMessage message)
    {
        return new ScheduledMessageSummary
        {
            Id = message.Id,
            Mode = message.Mode,
            CreatedAt = message.CreatedAt,
            DueAtUtc = message.DueAtUtc,
            ContentPreview = message.Content.Length <= 100
                ? message.Content
                : message.Content.Substring(0, 100)
        };
    }

    /// <summary>
    /// Maps each validation result to the text placed in the business exception. The horizon is
    /// shown in whole days, and the limit of 20 is written into the text as a literal.
    /// </summary>
    private static string DescribeScheduleViolation(ScheduledMessageViolation violation)
    {
        return violation switch
        {
            ScheduledMessageViolation.EmptyContent =>
                "Message content or imageRefs is required.",
            ScheduledMessageViolation.DueTimeNotUtc =>
                "Scheduled time must be an explicit UTC instant.",
            ScheduledMessageViolation.DueTimeNotInFuture =>
                "Scheduled time must be in the future.",
            ScheduledMessageViolation.BeyondHorizon =>
                $"Scheduled time cannot be more than {ScheduledMessagePolicy.MaxHorizon.TotalDays:0} days ahead.",
            ScheduledMessageViolation.LimitReached =>
                $"A session can hold at most {20} scheduled messages.",
            _ => "Scheduled message was rejected."
        };
    }
}
