/*
 * Lets a user steer an agent run that is already in progress, and falls back to the session's
 * pending-message queue when the run cannot take the text. It also records lifecycle history
 * events with counters, and tracks runtime user questions through to their expiry. A steer is
 * tracked by its id in _steerRecords. The record is created by SteerRunAsync, settled by executor
 * responses through TryHandleSteerResponseAsync, and any record still open when the run ends goes
 * to the queue through SettleUnresolvedSteersAtRunEndAsync. Steers that fall back are put into
 * _state.State.PendingMessages behind the message that was last in the queue when they arrived, in
 * the order they were submitted.
 */
using System.Collections.Concurrent;
using System.Text.Json;
using System.Threading.Channels;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Microsoft.Extensions.DependencyInjection;
using LinqToDB;
using Orleans;
using Orleans.Core;
using Orleans.Runtime;
using Orleans.Timers;
using CalsaBex.ClaudeHelper.Services;
using CalsaBex.DomainServices;
using CalsaBex.Models;
using CalsaBex.Orleans.Models;
using CalsaBex.SignalR;
using CalsaBex.Telemetry;
using Volo.Abp.DependencyInjection;

#nullable enable

namespace CalsaBex.Orleans;

internal partial class SessionGrain
{
    /// <summary>
    /// Takes a message the user sent while this session's agent was already running and hands it to
    /// the run in flight. When no run can take it, the message is sent as the next ordinary message.
    /// </summary>
    /// <remarks>
    /// The outcome is kept per steer id, so a retry with the same id resolves to the outcome that
    /// was already reached instead of to a second, duplicate delivery.
    /// </remarks>
    public async Task<SessionSteerResult> SteerRunAsync(string content, string steerId)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(content);
        ArgumentException.ThrowIfNullOrWhiteSpace(steerId);

        // A repeated steer id returns the stored outcome, else Steered, so nothing is
        // created or sent twice for it.
        if (_steerRecords.TryGetValue(steerId, out var recorded))
        {
            return recorded.ToResult(SessionSteerOutcome.Steered);
        }

        // The boundary is the last message queued right now.
        var queuedMessages = _state.State.PendingMessages.ToArray();
        // The record is stored before the first await, so a retry with the same id never repeats
        // message creation or delivery. For example, with queue [A, B] the boundary is B; with an
        // empty queue it is null. QueueOrder comes from a counter that only increases, so later
        // steers always get larger orders.
        var record = new SessionSteerRecord
        {
            QueueBoundaryMessage = queuedMessages.Length == 0 ? null : queuedMessages[^1],
            QueueOrder = ++_nextSteerOrder
        };
        _steerRecords[steerId] = record;

        var run = _activeRun;
        // A null run, a run being cancelled, or an executor type outside the steerable set sends
        // the text down the plain-message path.
        if (!CanTakeSteerNow(run))
        {
            record.Outcome = SessionSteerOutcome.Queued;
            _logger.LogInformation(
                "Steer {SteerId} for session {SessionId} has no run to take it; queued as the next message",
                steerId,
                _state.State.SessionId.Value);

            // No run can take the text, so it is sent as an ordinary next message.
            await SendInteractiveChatMessageAsync(content, MessageMode.Readonly);
            return record.ToResult(SessionSteerOutcome.Queued);
        }

        // Content and mode are set only on the steer path.
        record.Content = content;
        // The steer takes the running run's mode, not a fixed mode.
        record.Mode = run.Mode;

        // The message is persisted before delivery, so it exists whichever way delivery goes. Its
        // id is kept on the record so SetSteerStateAsync and ResolveQueuedSteerOrder can find it
        // later.
        var message = await CreateSteerMessageAsync(content, run.Mode, run.ExecutorType!.Value);
        record.MessageId = message.Id;

        // Only an Accepted result counts as delivered. Any other result, or an exception, leads to
        // the queue fallback.
        if (await TryDeliverSteerAsync(run.ExecutorType.Value, steerId, content))
        {
            // The executor's response may already have settled the outcome; otherwise the
            // confirmed delivery counts.
            record.Outcome ??= SessionSteerOutcome.Steered;
            return record.ToResult(SessionSteerOutcome.Steered);
        }

        // Nothing was confirmed, so the text keeps a place behind the work already in flight.
        await FallbackSteerToQueueAsync(record);
        return record.ToResult(SessionSteerOutcome.Queued);
    }

    /// <summary>
    /// Settles a steer from the outcome the executor reports with a provider response.
    /// </summary>
    /// <param name="response">The terminal message of a provider run.</param>
    /// <returns>True when the response carried a steer outcome, false when it carried none.</returns>
    internal Task<bool> TryHandleSteerResponseAsync(ClaudeCodeResponse response)
    {
        return TryHandleSteerOutcomeAsync(response.Steer);
    }

    /// <inheritdoc cref="TryHandleSteerResponseAsync(ClaudeCodeResponse)"/>
    internal Task<bool> TryHandleSteerResponseAsync(ExecutorResponse response)
    {
        return TryHandleSteerOutcomeAsync(response.Steer);
    }

    /// <summary>
    /// Returns true whenever the response carried a steer outcome, even when that outcome is
    /// ignored. A false return tells the caller the response had no steer part.
    /// </summary>
    private async Task<bool> TryHandleSteerOutcomeAsync(ExecutorSteerOutcome? outcome)
    {
        if (outcome == null)
        {
            return false;
        }

        // An id with no record is not acted on, but the response still counts as carrying a steer
        // outcome.
        if (!_steerRecords.TryGetValue(outcome.SteerId, out var record))
        {
            _logger.LogDebug(
                "Steer outcome {SteerId} for session {SessionId} has no record in this activation",
                outcome.SteerId,
                _state.State.SessionId.Value);
            return true;
        }

        if (record.OutcomeHandled || record.Outcome == SessionSteerOutcome.Queued)
        {
            // Already settled, or already handed to the queue.
            return true;
        }

        // The record is marked before the awaits below, so a later outcome for the same id hits
        // the early return instead of being applied twice.
        record.OutcomeHandled = true;

        if (outcome.Outcome == SteerOutcome.Consumed)
        {
            // An outcome already set on the record is kept; Steered is filled in only when none
            // exists.
            record.Outcome ??= SessionSteerOutcome.Steered;

            await SetSteerStateAsync(record, "delivered");

            return true;
        }

        // Any outcome other than Consumed returns the text to the queue.
        await FallbackSteerToQueueAsync(record);

        return true;
    }

    /// <summary>
    /// Reuses the message already stored for a steer that fell back, so the conversation does not
    /// get the text twice. Any other pending message gets a new user message.
    /// </summary>
    private async Task<DomainServices.SessionMessage> ResolveQueuedUserMessageAsync(
        PendingMessage pendingMessage,
        string provider,
        IReadOnlyList<SessionMessageImageReference> imageRefs)
    {
        // The '== true' comparison treats null metadata as having no steer id. An id that fails to
        // parse as a Guid also leads to a new message.
        if (pendingMessage.Metadata?.TryGetValue("steerMessageId", out var id) == true
            && Guid.TryParse(id, out var messageId))
        {
            var sessionId = _state.State.SessionId;
            var existing = await _serviceProvider.RunInUoWAsync<SessionGrainDbService, DomainServices.SessionMessage?>(
                async dbService => await dbService.GetStructuredMessageAsync(sessionId, messageId));
            if (existing != null)
            {
                return existing;
            }

            // When the stored message no longer exists, the pending text is written again as a new
            // user message.
            _logger.LogWarning(
                "Steered message {MessageId} of session {SessionId} is gone; its text is written again",
                messageId,
                sessionId.Value);
        }

        return await CreateUserMessageAsync(
            pendingMessage.Message,
            pendingMessage.Mode,
            provider,
            imageRefs);
    }

    /// <summary>
    /// The pattern fails for a null run and for a null ExecutorType, so a true result lets callers
    /// dereference ExecutorType safely. The type must be at or below OpenCodeCli in enum order, or
    /// be CodexCli.
    /// </summary>
    private static bool CanTakeSteerNow(ActiveRun? run)
    {
        // Only executors that accept input while a run is in flight can be steered.
        return run is
        {
            CancelRequested: false,
            ExecutorType: <= AIProviderType.OpenCodeCli or AIProviderType.CodexCli
        };
    }

    private async Task<DomainServices.SessionMessage> CreateSteerMessageAsync(
        string content,
        MessageMode mode,
        AIProviderType executorType)
    {
        var sessionId = _state.State.SessionId;
        var provider = _executorGrainFactory.ResolveProviderName(executorType);

        // The 'steer' metadata starts as 'sent'. SetSteerStateAsync later overwrites it, for
        // example with 'delivered'.
        return await _serviceProvider.RunInUoWAsync<SessionGrainDbService, DomainServices.SessionMessage>(async dbService =>
            await dbService.CreateUserMessageAsync(
                sessionId,
                content,
                mode,
                provider,
                new Dictionary<string, object?> { ["steer"] = "sent" }));
    }

    private async Task<bool> TryDeliverSteerAsync(
        AIProviderType executorType,
        string steerId,
        string content)
    {
        try
        {
            var executor = _executorGrainFactory.GetExecutorGrain(executorType, _state.State.CessionId);
            // The executor grain is chosen by executor type and CessionId.
            return await executor.SteerAsync(steerId, content) == SteerDeliveryResult.Accepted;
        }
        catch (Exception ex)
        {
            _logger.LogWarning(
                ex,
                "Steer {SteerId} of session {SessionId} failed in the executor; it falls back to the queue",
                steerId,
                _state.State.SessionId.Value);
            return false;
        }
    }

    /// <summary>
    /// Picks steers that were accepted but never settled by an executor outcome when the run ended.
    /// They fall back to the queue ordered by QueueOrder, so they keep their submission order.
    /// </summary>
    private async Task SettleUnresolvedSteersAtRunEndAsync()
    {
        var unresolved = _steerRecords.Values
            .Where(record => record.Outcome == SessionSteerOutcome.Steered && !record.OutcomeHandled)
            .OrderBy(record => record.QueueOrder)
            .ToList();

        foreach (var record in unresolved)
        {
            await FallbackSteerToQueueAsync(record);
        }
    }

    private void InsertSteerAtQueueBoundary(PendingMessage pending, SessionSteerRecord record)
    {
        var messages = _state.State.PendingMessages.ToList();
        // A null boundary means the queue was empty when the steer arrived, which gives -1 so the
        // insert goes at the front. A boundary with an ExecutionMessageId is matched on that id
        // with an ordinal comparison; otherwise it is matched by Equals. A boundary that is no
        // longer queued also gives -1.
        var boundaryIndex = record.QueueBoundaryMessage is not { } boundary
            ? -1
            : messages.FindLastIndex(item => boundary.ExecutionMessageId is { } boundaryId
                ? string.Equals(item.ExecutionMessageId, boundaryId, StringComparison.Ordinal)
                : item.Equals(boundary));
        var insertAt = boundaryIndex + 1;
        // Moves past steers already queued with a smaller QueueOrder, and stops at the first
        // non-steer message or later steer. For example, in queue [A, S3, C] with boundary A and
        // record order 5, the index moves from 1 to 2, giving [A, S3, S5, C].
        while (insertAt < messages.Count)
        {
            var queued = ResolveQueuedSteerOrder(messages[insertAt]);
            if (queued is not { } queuedOrder || queuedOrder >= record.QueueOrder)
            {
                break;
            }

            insertAt++;
        }

        messages.Insert(insertAt, pending);

        // The queue is replaced as a whole because a Queue cannot insert in the middle.
        RebuildPendingMessages(messages);
    }

    /// <summary>
    /// Returns null for a message without a parseable steerMessageId or without a matching record.
    /// The insertion walk treats such a message as a non-steer message and stops there.
    /// </summary>
    private long? ResolveQueuedSteerOrder(PendingMessage pending)
    {
        if (pending.Metadata?.TryGetValue("steerMessageId", out var id) != true
            || !Guid.TryParse(id, out var messageId))
        {
            return null;
        }

        return _steerRecords.Values.FirstOrDefault(record => record.MessageId == messageId)?.QueueOrder;
    }

    /// <summary>
    /// Steers with no persisted message, such as those sent on the plain-message path, have no
    /// metadata to change. Update, reload and broadcast each run in their own unit of work.
    /// </summary>
    private async Task SetSteerStateAsync(SessionSteerRecord record, string? steerState)
    {
        var messageId = record.MessageId;
        if (messageId == null)
        {
            return;
        }

        var sessionId = _state.State.SessionId;
        var updated = await _serviceProvider.RunInUoWAsync<SessionGrainDbService, bool>(
            async dbService => await dbService.UpdateStructuredMessageMetadataAsync(
                sessionId,
                messageId.Value,
                new Dictionary<string, object?> { ["steer"] = steerState }));

        // A failed update is only logged. The reload below still runs, and broadcasts only if the
        // message exists.
        if (!updated)
        {
            _logger.LogWarning(
                "Steered message {MessageId} of session {SessionId} was not found when its state changed to {State}",
                messageId.Value,
                sessionId.Value,
                steerState);
        }

        var message = await _serviceProvider.RunInUoWAsync<SessionGrainDbService, DomainServices.SessionMessage?>(
            async dbService => await dbService.GetStructuredMessageAsync(sessionId, messageId.Value));
        if (message != null)
        {
            // Pushes the reloaded message to the session's clients so they see the new steer
            // state.
            await _messageService.SendToSessionAsync(
                sessionId,
                MessageStreamingDto.CreateSingle(MessagePayloadMapper.ToMessageResponseDto(message)));
        }
    }

    /// <summary>
    /// Clears and refills the queue in place, keeping the order of the given sequence.
    /// </summary>
    private void RebuildPendingMessages(IEnumerable<PendingMessage> messages)
    {
        _state.State.PendingMessages.Clear();
        foreach (var message in messages)
        {
            _state.State.PendingMessages.Enqueue(message);
        }
    }

    /// <summary>
    /// Copies the metadata with an ordinal comparer, so the caller's dictionary is not changed. The
    /// Guid is written in its default string form, which Guid.TryParse reads back in
    /// ResolveQueuedSteerOrder and ResolveQueuedUserMessageAsync.
    /// </summary>
    private static Dictionary<string, string> WithPersistedMessageId(
        Dictionary<string, string>? metadata,
        Guid messageId)
    {
        var persisted = metadata == null
            ? new Dictionary<string, string>(StringComparer.Ordinal)
            : new Dictionary<string, string>(metadata, StringComparer.Ordinal);
        persisted["steerMessageId"] = messageId.ToString();
        return persisted;
    }

    private async Task TryEmitLifecycleCompletionAsync(
        DomainServices.Session session,
        PendingMessage pendingMessage,
        bool validationPassed)
    {
        // Nothing is recorded for a message that failed validation.
        if (!validationPassed)
        {
            return;
        }

        // Association types not listed here record nothing.
        switch (pendingMessage.AssociationType)
        {
            case MessageAssociationType.ProposalGeneration:
                // The timeline event and the counter share one dedupe key, for example
                // 'proposal-generated:m1' when ExecutionMessageId is 'm1'. When that id is null,
                // the session id is used instead.
                await TryRecordTimelineAndCounterAsync(
                    SystemHistoryFactory.CreateTimelineEvent(
                        entityType: "proposal",
                        entityId: ResolveProposalEntityId(session),
                        code: "proposal.generated",
                        dedupeKey: "proposal-generated:" + (pendingMessage.ExecutionMessageId ?? session.Id.Value),
                        metadata: new
                        {
                            proposalName = session.ProposalName,
                            sessionCode = session.Code.Value,
                            sessionTitle = session.Title,
                            lifecycleStatus = session.Status.ToString(),
                            action = "generate",
                            assistantMessageId = pendingMessage.ExecutionMessageId,
                            heroId = ResolvePendingHeroId(pendingMessage)
                        },
                        occurredAtUtc: DateTime.UtcNow,
                        projectId: session.ProjectId.Value.ToString(),
                        sessionId: session.Id.Value,
                        source: "session-runtime"),
                    SystemHistoryFactory.CreateCounterMutation(
                        metric: "proposalGeneratedCount",
                        delta: 1,
                        dedupeKey: "proposal-generated:" + (pendingMessage.ExecutionMessageId ?? session.Id.Value),
                        occurredAtUtc: null));
                break;
            case MessageAssociationType.ProposalExecution:
                await TryRecordTimelineAndCounterAsync(
                    SystemHistoryFactory.CreateTimelineEvent(
                        entityType: "proposal",
                        entityId: ResolveProposalEntityId(session),
                        code: "proposal.executed",
                        dedupeKey: "proposal-executed:" + (pendingMessage.ExecutionMessageId ?? session.Id.Value),
                        metadata: new
                        {
                            proposalName = session.ProposalName,
                            sessionCode = session.Code.Value,
                            sessionTitle = session.Title,
                            lifecycleStatus = session.Status.ToString(),
                            action = "execute",
                            assistantMessageId = pendingMessage.ExecutionMessageId,
                            heroId = ResolvePendingHeroId(pendingMessage)
                        },
                        occurredAtUtc: DateTime.UtcNow,
                        projectId: session.ProjectId.Value.ToString(),
                        sessionId: session.Id.Value,
                        source: "session-runtime"),
                    SystemHistoryFactory.CreateCounterMutation(
                        metric: "proposalExecutedCount",
                        delta: 1,
                        dedupeKey: "proposal-executed:" + (pendingMessage.ExecutionMessageId ?? session.Id.Value),
                        occurredAtUtc: null));
                break;
            case MessageAssociationType.ProposalArchive:
                // The identity is resolved before recording; a failed lookup gives IsValid false
                // and a null name. The repository name fills both archivedByRepository and
                // executor.
                var repositoryIdentity = await ResolveArchiveRepositoryIdentityAsync(session);
                await TryRecordTimelineAndCounterAsync(
                    SystemHistoryFactory.CreateTimelineEvent(
                        entityType: "proposal",
                        entityId: ResolveProposalEntityId(session),
                        code: "proposal.archived",
                        dedupeKey: "proposal-archived:" + (pendingMessage.ExecutionMessageId ?? session.Id.Value),
                        metadata: new
                        {
                            proposalName = session.ProposalName,
                            sessionCode = session.Code.Value,
                            sessionTitle = session.Title,
                            lifecycleStatus = session.Status.ToString(),
                            action = "archive",
                            repositoryIdentityValid = repositoryIdentity.IsValid,
                            archivedByRepository = repositoryIdentity.RepositoryName,
                            executor = repositoryIdentity.RepositoryName,
                            assistantMessageId = pendingMessage.ExecutionMessageId,
                            heroId = ResolvePendingHeroId(pendingMessage)
                        },
                        occurredAtUtc: DateTime.UtcNow,
                        projectId: session.ProjectId.Value.ToString(),
                        sessionId: session.Id.Value,
                        source: "session-runtime"),
                    SystemHistoryFactory.CreateCounterMutation(
                        metric: "proposalArchivedCount",
                        delta: 1,
                        dedupeKey: "proposal-archived:" + (pendingMessage.ExecutionMessageId ?? session.Id.Value),
                        occurredAtUtc: null));
                // An archive also records a session-level event and counter, deduped by session id
                // alone.
                await TryRecordTimelineAndCounterAsync(
                    SystemHistoryFactory.CreateTimelineEvent(
                        entityType: "session",
                        entityId: session.Id.Value,
                        code: "session.archived",
                        dedupeKey: "session-archived:" + session.Id.Value,
                        metadata: new
                        {
                            sessionCode = session.Code.Value,
                            sessionTitle = session.Title,
                            sessionType = session.Type.ToString(),
                            lifecycleStatus = session.Status.ToString(),
                            proposalName = session.ProposalName,
                            workingDirectory = session.WorkingDirectory
                        },
                        occurredAtUtc: DateTime.UtcNow,
                        projectId: session.ProjectId.Value.ToString(),
                        sessionId: session.Id.Value,
                        source: "session-runtime"),
                    SystemHistoryFactory.CreateCounterMutation(
                        metric: "sessionArchivedCount",
                        delta: 1,
                        dedupeKey: "session-archived:" + session.Id.Value,
                        occurredAtUtc: null));
                break;
        }
    }

    /// <summary>
    /// Uses the source 'session-grain', unlike the 'session-runtime' source on lifecycle
    /// completions.
    /// </summary>
    private async Task TryEmitSessionDeletedAsync(DomainServices.Session session)
    {
        await TryRecordTimelineAndCounterAsync(
            SystemHistoryFactory.CreateTimelineEvent(
                entityType: "session",
                entityId: session.Id.Value,
                code: "session.deleted",
                dedupeKey: "session-deleted:" + session.Id.Value,
                metadata: new
                {
                    sessionCode = session.Code.Value,
                    sessionTitle = session.Title,
                    sessionType = session.Type.ToString(),
                    lifecycleStatus = session.Status.ToString(),
                    proposalName = session.ProposalName,
                    workingDirectory = session.WorkingDirectory
                },
                occurredAtUtc: DateTime.UtcNow,
                projectId: session.ProjectId.Value.ToString(),
                sessionId: session.Id.Value,
                source: "session-grain"),
            SystemHistoryFactory.CreateCounterMutation(
                metric: "sessionDeletedCount",
                delta: 1,
                dedupeKey: "session-deleted:" + session.Id.Value,
                occurredAtUtc: null));
    }

    /// <summary>
    /// Failures are logged and never rethrown, so history recording cannot fail the caller's
    /// operation.
    /// </summary>
    private async Task TryRecordTimelineAndCounterAsync(
        HistoricalTimelineEventWriteModel timelineEvent,
        GlobalCounterMutation? counterMutation = null)
    {
        try
        {
            await GrainFactory.GetHistoricalTimelineGrain().RecordAsync(timelineEvent);

            if (counterMutation != null)
            {
                // The counter is changed only after the timeline write succeeds. If the counter
                // call throws, the timeline event stays recorded.
                await GrainFactory.GetGlobalCounterGrain().IncrementAsync(counterMutation);
            }
        }
        catch (Exception ex)
        {
            _logger.LogWarning(
                ex,
                "Failed to emit session lifecycle history. SessionId={SessionId}, Code={Code}",
                _state.State.SessionId.Value,
                timelineEvent.Code);
        }
    }

    /// <summary>
    /// Whitespace is trimmed: a ProposalName of ' Foo ' gives 'Foo'. A null or blank name falls
    /// back to the session id.
    /// </summary>
    private static string ResolveProposalEntityId(DomainServices.Session session)
    {
        return string.IsNullOrWhiteSpace(session.ProposalName)
            ? session.Id.Value
            : session.ProposalName.Trim();
    }

    /// <summary>
    /// Returns the trimmed hero id, or null when the metadata, the key or a non-blank value is
    /// missing.
    /// </summary>
    private static string? ResolvePendingHeroId(PendingMessage pendingMessage)
    {
        if (pendingMessage.Metadata == null)
        {
            return null;
        }

        return pendingMessage.Metadata.TryGetValue(ChatHeroIdMetadataKey, out var heroId) &&
               !string.IsNullOrWhiteSpace(heroId)
            ? heroId.Trim()
            : null;
    }

    private async Task<(bool IsValid, string? RepositoryName)> ResolveArchiveRepositoryIdentityAsync(DomainServices.Session session)
    {
        try
        {
            // A missing project passes a null path to the resolver.
            var project = await _serviceProvider.RunInUoWAsync<SessionGrainDbService, DomainServices.Project?>(
                async dbService => await dbService.GetProjectAsync(session.ProjectId));

            return await MonoSpecAchievementRepositoryResolver.ResolveArchiveIdentityAsync(
                _monoSpecsService,
                project?.Path,
                session.WorkingDirectory,
                session.Metadata);
        }
        catch (MonoSpecsConfigInvalidException ex)
        {
            // An invalid configuration and any other error both give (false, null). Only the log
            // message differs.
            _logger.LogWarning(
                ex,
                "Failed to resolve MonoSpecs archive repository identity because the configuration is invalid. SessionId={SessionId}",
                session.Id.Value);
            return (false, null);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(
                ex,
                "Failed to resolve MonoSpecs archive repository identity for session {SessionId}",
                session.Id.Value);
            return (false, null);
        }
    }

    // ========================================
    // Pending user questions (pending runtime tool input)
    // ========================================

    /// <summary>
    /// Stamps the active run onto the pending user question of an assistant message before it is
    /// persisted, and tracks the question as pending while a run is active.
    /// </summary>
    private void StampPendingUserQuestion(DomainServices.SessionMessage message)
    {
        // A message without a stored user question is left untouched.
        var stored = MessagePayloadMapper.ReadStoredUserQuestion(message);
        if (stored is null)
        {
            return;
        }

        var run = _activeRun;
        // Without an active run, RunId is null and the mode defaults to Readonly.
        stored.RunId = run?.RunId;
        stored.Mode = run?.Mode ?? MessageMode.Readonly;

        MessagePayloadMapper.ApplyUserQuestion(message, stored);

        // Only questions asked during a run are indexed and counted as pending. An expiry for an
        // untracked question is later ignored as unknown.
        if (run != null)
        {
            _userQuestionIndex[stored.QuestionId] = new UserQuestionReference(message.Id, run.RunId);
            _pendingUserQuestionIds.Add(stored.QuestionId);
        }
    }

    /// <returns>True when no other runtime question remains pending.</returns>
    private bool UntrackPendingUserQuestion(string questionId)
    {
        // Removing an id that is not tracked changes nothing; the result still reports whether the
        // set is empty.
        _pendingUserQuestionIds.Remove(questionId);
        return _pendingUserQuestionIds.Count == 0;
    }

    internal async Task HandleUserQuestionStateChangeAsync(ExecutorUserQuestion change)
    {
        // Only an 'expired' state change is handled, compared case-sensitively. Every other state
        // change is ignored.
        if (change is null || !string.Equals(change.State, "expired", StringComparison.Ordinal))
        {
            return;
        }
        if (!_userQuestionIndex.TryGetValue(change.QuestionId, out var reference))
        {
            _logger.LogDebug(
                "Ignoring an expiry for unknown question {QuestionId} of session {SessionId}",
                change.QuestionId,
                _state.State.SessionId.Value);
            return;
        }
        // A question in _answeringQuestions is not expired, so the answer path keeps control of
        // it.
        if (_answeringQuestions.Contains(change.QuestionId))
        {
            return;
        }

        var expiredMessage = await TransitionUserQuestionAsync(
            reference.MessageId,
            stored =>
            {
                // Only a still-pending question moves to 'expired'. An answered or already expired
                // question is left as it is.
                if (!string.Equals(stored.State, "pending", StringComparison.Ordinal))
                {
                    return false;
                }

                stored.State = "expired";
                return true;
            });
        // With no message back, the question stays in the pending set and the run is not resumed.
        if (expiredMessage is null)
        {
            return;
        }

        // Untracks the question, and resumes only when no other runtime question remains pending.
        await ResumeWhenNoQuestionIsPendingAsync(UntrackPendingUserQuestion(change.QuestionId));
    }
}
