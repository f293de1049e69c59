using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Orleans;
using CalsaBex.Application.DTOs;
using CalsaBex.Application.Services;
using CalsaBex.Models;
using CalsaBex.Orleans.Handlers;
using CalsaBex.Orleans.Models;
using CalsaBex.ClaudeHelper.Services;
using CalsaBex.DomainServices;
using Volo.Abp;
using Volo.Abp.Domain.Entities;
using Orleans.Runtime;

namespace CalsaBex.Orleans;

internal partial class SessionGrain : Grain, ISessionGrain, IResettableGrain, IExecutorStreamMapper
{
    private async Task<PendingMessage> BuildHeroContinuationPendingMessageAsync(
        Session session,
        ProposalStageExecutorKey? stage,
        ResolvedChatHero target,
        string? previousAgentName)
    {
        var locale = await ResolveUserMessageLocaleAsync();
        var heroSummary = await _serviceProvider.RunInUoWAsync<SessionGrainDbService, Project>(db =>
            db.GetProjectAsync(session.ProjectId));
        var repositoryStep = await ProposalSessionGrain.ResolveRepositoryScopeStepAsync(
            session.Metadata,
            session.ProjectId,
            heroSummary,
            locale,
            () => _serviceProvider.GetRequiredService<SelectAllRepositoryResolver>(),
            _logger,
            session.Id,
            false);
        // A failed repository scope stops the hand-over before any message or continuation is
        // built.
        if (repositoryStep.FailureMessage is not null)
        {
            throw new BusinessException(
                SwitchInvalidStateCode,
                repositoryStep.FailureMessage);
        }

        var messages = await _serviceProvider.RunInUoWAsync<SessionGrainDbService, List<SessionMessage>>(db =>
            db.GetStructuredSessionMessagesAsync(session.Id));
        // The inherited mode comes from the newest user message that carries text, image or
        // document content and no tool result. Tool-result messages are also typed as user
        // messages, so they are excluded here. With no such message the value is null.
        var inheritedMode = messages
            .Where(message => message.Type == MessageType.User &&
                              message.ContentBlocks.Any(block =>
                                  block is TextContentBlock or ImageContentBlock or DocumentContentBlock) &&
                              !message.ContentBlocks.Any(block => block is ToolResultContentBlock))
            .OrderByDescending(message => message.Timestamp)
            .Select(message => (MessageMode?)message.Mode)
            .FirstOrDefault();

        var mode = ResolveHeroContinuationMode(session.Type, session.Status, stage, inheritedMode);
        var continuation = new HeroContinuation
        {
            HeroId = target.HeroId,
            ExecutorType = target.ExecutorType,
            CessionId = CessionId.New(),
            PreviousCessionId = _state.State.CessionId,
            StageKey = stage,
            SettledStatus = session.Status,
            HistoryMessageId = Guid.NewGuid(),
            PreviousAgentName = previousAgentName,
            NewAgentName = ResolveAgentDisplayName(target.Summary.Name, target.HeroId)
        };
        var prompt = BuildHeroContinuationPrompt(
            session.Id,
            session.Type,
            continuation,
            mode,
            repositoryStep.Instructions,
            locale);

        // Every mode other than Edit yields a read-only message.
        var pendingMessage = mode == MessageMode.Edit
            ? PendingMessage.Edit(prompt)
            : PendingMessage.Readonly(prompt);
        pendingMessage.Continuation = continuation;
        return pendingMessage;
    }

    private async IAsyncEnumerable<SessionMessage> MapExecutorMessagesAsync(
        IExecutorStreamGrain? executorGrain,
        AIProviderType executorType,
        PendingMessage pendingMessage,
        string? heroId,
        MessageHeroSnapshotDto? heroSnapshot,
        string? systemMessage,
        [EnumeratorCancellation] CancellationToken token,
        bool interactiveUserInput = false)
    {
        await foreach (var sessionMessage in _sessionExecutionManager.CreateExecutorSessionMessageStream(
                           executorGrain, executorType, pendingMessage, heroId, heroSnapshot, systemMessage,
                           token, this, interactiveUserInput)
                       .WithCancellation(token))
            yield return sessionMessage;
    }

    private async Task HandlePendingMessageCoreAsync(
        ISessionHandler handler,
        PendingMessage pendingMessage)
    {
        var sessionId = GetStreamKey();
        var streamedChunks = 0;
        string? executionError = null;
        var heartbeatState = new SessionExecutionHeartbeatState();

        try
        {
            // If the session cannot be marked active, nothing runs; the finally block still
            // settles or clears the flag.
            if (!await _serviceProvider.RunInUoWAsync<SessionGrainDbService, bool>(async s =>
                    await s.SetSessionActiveAsync(sessionId, true)))
            {
                return;
            }

            if (!await _serviceProvider.RunInUoWAsync<SessionGrainDbService, bool>(async s =>
            {
                var session = await s.SessionGrainGetAsync(sessionId);
                return await handler.HandleStatusTransitionAsync(
                    session,
                    pendingMessage);
            }))
            {
                // The active flag set above is cleared right away when the handler rejects the
                // status transition, so a refused message leaves the session inactive.
                await _serviceProvider.RunInUoWAsync<SessionGrainDbService, bool>(async s =>
                    await s.SetSessionActiveAsync(sessionId, false));
                return;
            }

            await PublishDomainEventAsync(
                DomainEvents.PendingMessageActivated.Create(sessionId, pendingMessage),
                sessionId);

            await _sessionExecutionManager.ExecuteStreamingAsync(
                this,
                handler,
                pendingMessage,
                async sessionMessage =>
                {
                    // Interlocked is used because the chunk count and heartbeat ticks are also
                    // read outside this callback, by the completion callback and the heartbeat
                    // state.
                    Interlocked.Increment(ref streamedChunks);
                    Interlocked.Exchange(ref heartbeatState.LastProgressUtcTicks, DateTimeOffset.UtcNow.UtcTicks);
                    _logger.LogTrace("Received mapped session message for session {SessionId}", sessionId.Value);

                    var blockError = sessionMessage.ContentBlocks
                        .OfType<ResultContentBlock>()
                        .FirstOrDefault(block => block.IsError);

                    if (blockError is not null && !string.IsNullOrWhiteSpace(blockError.Result))
                    {
                        // Only the first non-blank error result is kept; later error blocks in the
                        // same run are ignored.
                        executionError ??= blockError.Result;
                    }

                    var dto = MessagePayloadMapper.ToMessageResponseDto(sessionMessage);

                    await _signalRService.SendToSessionAsync(
                        dto.SessionId,
                        MessageStreamingDto.CreateSingle(dto));

                    // This runs after the message is sent to the browser, so the session enters
                    // waiting-for-reply only once the question has been published.
                    await EnterWaitingForReplyAfterQuestionPublishedAsync(sessionMessage);
                },
                async (currentPendingMessage, trafficEnvelope) =>
                {
                    // The count is read once, before the unit of work, so the handler sees one
                    // consistent total.
                    var totalChunks = Volatile.Read(ref streamedChunks);
                    return await _serviceProvider.RunInUoWAsync<SessionGrainDbService, bool>(async s =>
                    {
                        var session = await s.SessionGrainGetAsync(sessionId);
                        return await handler.OnMessageCompletedAsync(
                            session,
                            currentPendingMessage,
                            totalChunks);
                    });
                },
                heartbeatState);

            var terminalSession = await _serviceProvider.RunInUoWAsync<SessionGrainDbService, Session>(async s =>
                await s.SessionGrainGetAsync(sessionId));
            await AutomationEventPublisher.PublishSessionTerminalSignalAsync(
                _serviceProvider,
                terminalSession);
        }
        catch (InvalidOperationException ex) when (ex.Message.Contains("not valid", StringComparison.OrdinalIgnoreCase))
        {
            LogSessionRuntimeLifecycleAbandoned(ex);
        }
        catch (SessionToolPromptApplicationException ex)
        {
            _logger.LogWarning(ex, "Session prompt {PhaseTemplateKey} did not apply to session {SessionId}", ex.PhaseTemplateKey, sessionId.Value);
            // ??= keeps an error already reported by a streamed result block, so the log reports
            // the first failure.
            executionError ??= ex.Message;
        }
        catch (Exception ex)
        {
            // The fault is remembered before rethrowing so the finally block below can see it and
            // settle the session as an infrastructure termination.
            RememberSessionRuntimeFault(ex);
            throw;
        }
        finally
        {
            // The stored fault is looked up only when a runtime fault was signalled, which keeps
            // the normal exit free of that extra read.
            var storedError = sessionRuntimeFaultSignal == null
                ? null
                : await TryRecordStoredRuntimeFaultAsync(sessionId);
            // A fault recorded in storage takes precedence over the in-memory signal; either one
            // means the run ended for infrastructure reasons rather than normally.
            var infrastructureTermination = storedError ?? sessionRuntimeFaultSignal;
            var inactiveSettled = false;
            // Normal inactivity settlement is tried only when no fault was seen. If settlement
            // fails or a fault exists, the active flag is cleared directly so the session never
            // stays marked active.
            if (infrastructureTermination == null &&
                await RequestInactivitySettlementAsync(sessionId, RuntimeSettlementKind.Normal))
            {
                inactiveSettled = true;
            }
            else
            {
                await ClearActiveFlagWithRetryAsync(sessionId);
            }

            // Re-evaluation runs whenever normal settlement did not complete, including after a
            // fault, so the session can be picked up again instead of stalling.
            if (!inactiveSettled || infrastructureTermination != null)
            {
                await ReEvaluateSessionAfterActivationAsync();
            }

            _logger.LogInformation(
                "Session msg loop exited [SessionId={SessionId}, Chunks={Chunks}, Outcome={Outcome}, ActiveFlagCleared={InactiveSettled}]",
                sessionId.Value,
                streamedChunks,
                string.IsNullOrWhiteSpace(executionError) ? "success" : "failed",
                inactiveSettled);
        }
    }

    private async Task<List<SessionMessage>> GetStructuredSessionMessagesAsync(SessionId sessionId)
    {
        return await _serviceProvider.RunInUoWAsync<SessionGrainDbService, List<SessionMessage>>(dbService =>
            dbService.GetStructuredSessionMessagesAsync(sessionId));
    }

    private async Task<bool> TransitionWaitingForReplyAsync(
        SessionId sessionId,
        Func<SessionStatus, bool> acceptsStatus,
        Action<Session> transition)
    {
        return await _serviceProvider.RunInUoWAsync<SessionGrainDbService, bool>(async dbService =>
        {
            var session = await dbService.SessionGrainGetAsync(sessionId);
            // When the current status is not accepted, the session is left untouched and false is
            // returned, so the caller can tell the transition did not happen.
            if (!acceptsStatus(session.Status))
            {
                return false;
            }

            // A waiting session without a readable origin is only logged. The transition still
            // applies, and the fallback status takes effect.
            if (session.Status == SessionStatus.WaitingForReply &&
                !session.TryGetWaitingOrigin(out _))
            {
                _logger.LogInformation(
                    "Session {SessionId} is waiting without a usable origin (stored value {RawOrigin}); the fallback status applies",
                    sessionId.Value,
                    session.WaitingOriginRaw ?? "<none>");
            }

            await dbService.SetSessionStatusAsync(sessionId, transition);
            return true;
        });
    }
}
