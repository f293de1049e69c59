/*
 * Runs one queued pending message through a session from start to finish. It first checks any hero
 * continuation and takes a concurrency slot, refusing the message with a completion notice if no
 * slot is free. It then resolves the executor route, marks the session active and moves it into
 * its processing status. Next it dispatches the executor stream through the handler and relays
 * each stored message to clients as a chunk. The run ends in a success, cancellation or failure
 * branch, and a shared finally tears down the run state. The branches share the run object from
 * the processing scope, the persisted grain state, `_runStartedAt` and the `isDeactivated` flag,
 * which records whether the session and its slot were already released.
 */
using System.Linq;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Orleans;
using CalsaBex.Application.Contracts.Localization;
using CalsaBex.ClaudeHelper.AI;
using CalsaBex.DomainServices;
using CalsaBex.Models;
using CalsaBex.Orleans.Models;
using CalsaBex.Telemetry;
using Volo.Abp;

namespace CalsaBex.Orleans;

/// <summary>
/// 会话 Grain 实现
/// Per-session FIFO 处理队列保证消息顺序
/// </summary>
internal partial class SessionGrain : Grain, ISessionGrain, IResettableGrain, IExecutorStreamMapper
{
    /// <summary>
    /// The caller supplies two messages: `pendingMessage` drives execution, routing and the status
    /// transition, while `currentPendingMessage` is passed to completion handling and decides the
    /// continuation-run check at the end.
    /// </summary>
    internal async Task HandlePendingMessageCoreAsync(
        Handlers.ISessionHandler handler,
        Session session,
        PendingMessage pendingMessage,
        PendingMessage currentPendingMessage,
        CancellationToken token)
    {
        // The scope is disposed when the method exits on any path. Its token, not the caller's
        // `token`, is used for executor work, so cancelling the run goes through `effectiveToken`.
        using var scope = BeginActiveProcessingScope(token);
        var run = scope.Run;
        run.Mode = pendingMessage.Mode;
        var effectiveToken = scope.Token;
        var sessionId = session.Id;
        var runtimeComponent = GetRuntimeComponent(session.Type);
        // State is written only when the resolver reports that it removed legacy executor data.
        if (SessionExecutorSelectionResolver.CleanupLegacyExecutorState(_state.State))
        {
            await _state.WriteStateAsync(token);
        }

        // A continuation builds its route here, and that route then replaces runtime resolution
        // further down; when it stays null, the runtime component picks the route.
        SessionExecutionRoute? executionRouteForCleanup = null;
        var continuation = pendingMessage.Continuation;
        if (continuation is not null)
        {
            // A continuation is authorized against the proposal stage it was settled in; if a
            // proposal session has moved to another status since then, the run is refused.
            if (session.Type == SessionType.Proposal &&
                session.Status != continuation.SettledStatus)
            {
                throw new BusinessException(
                    SwitchInvalidStateCode,
                    "The continuation's authorized proposal stage has changed.");
            }

            // Finalization happens before the target is validated, so it has already run when
            // either unavailable-target exception below is thrown.
            await FinalizeHeroContinuationAsync(continuation);
            var continuationTarget = await TryResolveExecutableChatHeroAsync(
                continuation.HeroId,
                effectiveToken);
            // A missing hero and a hero whose executor type no longer matches the continuation are
            // refused with the same code and message.
            if (continuationTarget is null ||
                continuationTarget.Value.ExecutorType != continuation.ExecutorType)
            {
                throw new BusinessException(
                    SwitchTargetUnavailableCode,
                    "The selected continuation Agent is unavailable.");
            }
            var continuationHero = await _serviceProvider.RunInUoWAsync<SessionGrainDbService, ResolvedChatHero>(dbSvc =>
                dbSvc.GetHeroChatHeroSummaryDtoAsync(continuation.HeroId));
            if (continuationHero is null)
            {
                throw new BusinessException(
                    SwitchTargetUnavailableCode,
                    "The selected continuation Agent is unavailable.");
            }
            // Non-chat sessions get a stage hero snapshot built from the continuation's StageKey.
            // That key must be present: `.Value` on a null nullable throws
            // InvalidOperationException. Chat sessions only snapshot the hero summary.
            executionRouteForCleanup = new SessionExecutionRoute(
                continuation.ExecutorType,
                "hero-continuation",
                continuation.StageKey,
                continuation.HeroId,
                session.Type != SessionType.Chat
                    ? MessagePayloadMapper.CreateStageHeroSnapshot(
                        BuildStoppedProposalStageSelection(
                            continuation.StageKey!.Value,
                            TryGetExistingStageSelection(continuation.StageKey.Value),
                            continuationHero))
                    : MessagePayloadMapper.CreateChatHeroSnapshot(continuationHero.Summary));
        }

        // 初始化并发管理器（首次调用时自动初始化）
        var maxLimit = await ResolveEffectiveConcurrencyLimitAsync();
        // The limit is resolved and passed in before every activation attempt, so the manager
        // receives the currently effective value each time.
        SessionConcurrencyManager.Initialize(maxLimit);

        // 尝试激活会话（受并发数限制）
        var activationResult = SessionConcurrencyManager.TryActivateSession(sessionId);

        // On refusal no slot is held, no active flag is set and no status changes. Clients receive
        // a completion with zero chunks, no executor type and a localized error that carries the
        // current and maximum counts.
        if (!activationResult.Allowed)
        {
            // 并发数已满，回复拒绝消息
            _logger.LogWarning(
                "Session {SessionId} cannot activate: concurrent limit reached ({Current}/{Max}). Reason: {Reason}",
                sessionId.Value,
                activationResult.CurrentActiveCount,
                activationResult.MaxLimit,
                activationResult.Reason);

            // 向 SignalR 推送拒绝消息
            var completedDto = MessageCompletedDto.Create(sessionId, 0, null);
            completedDto.RunId = run.RunId;
            var userLocale = await ResolveUserMessageLocaleAsync();
            completedDto.Error = SessionUserMessages.ConcurrencyLimitReached(
                userLocale,
                activationResult.CurrentActiveCount,
                activationResult.MaxLimit);
            await _messageService.SendToSessionAsync(sessionId, completedDto);
            return; // 直接返回，不激活
        }

        // From here on the run owns a concurrency slot; the success path frees it with
        // ReleaseRunSlot, and other paths free it through stop effects or session release.
        run.SlotHeld = true;
        _logger.LogInformation(
            "Session {SessionId} passed concurrency check ({Current}/{Max}), proceeding with activation",
            sessionId.Value,
            activationResult.CurrentActiveCount,
            activationResult.MaxLimit);

        // 在处理开始时激活会话(SignalIsActive = true)
        var executionRoute = executionRouteForCleanup
            ?? await runtimeComponent.ResolveExecutionRouteAsync(
                session,
                pendingMessage,
                CancellationToken.None);
        // A null route ends processing silently, with no completion message sent to clients.
        if (executionRoute is null)
        {
            return;
        }

        _logger.LogInformation(
            "Resolved execution target for session {SessionId} (association: {AssociationType}, stageKey: {StageKey}, finalHeroId: {FinalHeroId}, finalExecutorType: {FinalExecutorType}, finalSelectionSource: {FinalSelectionSource}, cessionId: {CessionId}, workingDirectory: {WorkingDirectory})",
            sessionId.Value,
            pendingMessage.AssociationType,
            executionRoute.StageKeyForLog,
            executionRoute.HeroId ?? "(none)",
            executionRoute.ExecutorType,
            executionRoute.SelectionSource,
            _state.State.CessionId.Value,
            session.WorkingDirectory);

        // Retired executor types are refused after the slot is taken and before any state or the
        // session's active flag changes.
        if (executionRoute.ExecutorType.IsCompatibilityOnlyProviderType())
        {
            await RefuseRetiredExecutorRunAsync(sessionId, executionRoute.ExecutorType);
            return;
        }

        // The executor type is persisted only when it differs, which avoids a state write per
        // message for the same executor; the finally clears it again.
        if (_state.State.CurrentExecutorType != executionRoute.ExecutorType)
        {
            _state.State.CurrentExecutorType = executionRoute.ExecutorType;
            await _state.WriteStateAsync();
        }

        var providerName = _executorGrainFactory.ResolveProviderName(executionRoute.ExecutorType);
        // The active flag is set before the status transition so the catch below can undo it
        // through EnsureSessionReleasedAsync.
        var isActiveChanged = await _serviceProvider.RunInUoWAsync<SessionGrainDbService, bool>(dbSvc => dbSvc.SetSessionActiveAsync(sessionId, true));
        _logger.LogInformation("Session {SessionId} activated at start of message processing, changed: {IsActiveChanged}",
            sessionId.Value, isActiveChanged);

        await MarkPendingHeadActivatedAsync();

        await TryReportDailyAchievementConcurrencyAsync(sessionId);

        // Each parsed reference becomes one SessionMessageImageReference with the same fields; a
        // message with no images yields an empty list.
        var queuedImages = ParsePendingImageReferences(pendingMessage)
            .Select(imageRef => new SessionMessageImageReference
            {
                SessionId = imageRef.SessionId,
                ImageId = imageRef.ImageId,
                CalreroImageUrl = imageRef.CalreroImageUrl,
                PreviewUrl = imageRef.PreviewUrl,
                FileName = imageRef.FileName,
                ContentType = imageRef.ContentType,
                FileSize = imageRef.FileSize
            })
            .ToList();
        var queuedUserMessage = await ResolveQueuedUserMessageAsync(pendingMessage, providerName, queuedImages);

        // 更新会话状态(处理中)
        try
        {
            // If this transition fails, the session is released as in the finally below (active
            // flag cleared, slot freed), clients get a start-failure completion and the exception
            // is rethrown.
            var sessionUpdated = await _serviceProvider.RunInUoWAsync<SessionGrainDbService, bool>(async dbSvc =>
                await handler.HandleStatusTransitionAsync(await dbSvc.SessionGrainGetAsync(sessionId), pendingMessage));

            // 只要更新成功就应该推送,因为前端可能没有订阅 SystemStateChanged
            // 通过向当前 Session 广播 SessionUpdated,确保前端能收到状态变更通知
            await BroadcastSessionUpdatedAsync(sessionId);

            _logger.LogInformation("Session {SessionId} status updated, isActive changed: {IsActiveChanged}",
                sessionId.Value, sessionUpdated);

            await TryScheduleConversationTitleOptimizationAsync(session, queuedUserMessage);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to transition session {SessionId} status for message processing", sessionId.Value);

            // 确保不会留下半提交状态
            await EnsureSessionReleasedAsync(sessionId);
            await BroadcastSessionUpdatedAsync(sessionId);
            var dto = MessageCompletedDto.Create(sessionId, 0, executionRoute.ExecutorType);
            dto.RunId = run.RunId;
            dto.Error = $"Failed to start execution: {ex.Message}";
            await _messageService.SendToSessionAsync(sessionId, dto);
            throw;
        }

        // `isDeactivated` becomes true only once the session has been released inside the try,
        // either on success or through stop effects; the finally otherwise releases it.
        var isDeactivated = false;
        var totalChunks = 0;

        // `totalChunks` is the count returned by the handler, while `streamedChunks` counts
        // callback invocations and feeds the heartbeat while the handler is still running.
        var streamedChunks = 0;
        var executionError = (string?)null;
        var exectrace = ServiceProviderServiceExtensions.GetService<CalsaBexAIAgentTelemetry>(_serviceProvider);
        var agentName = executionRoute.ExecutorType.ToString();
        // Produces "<SessionType>.<AssociationType>" as the telemetry operation name.
        var operationName = $"{session.Type}.{pendingMessage.AssociationType}";
        var projectId = session.ProjectId.Value.ToString();
        var agentTelemetryContext = new AgentTelemetryContext(
            agentName,
            operationName,
            projectId,
            null);
        // Telemetry is optional. With no CalsaBexAIAgentTelemetry registered, every exectrace call is
        // skipped.
        using var agentActivity = exectrace?.StartAgentExecutionActivity(agentTelemetryContext);
        exectrace?.RecordAgentStarted(agentTelemetryContext);
        var agentStopwatch = System.Diagnostics.Stopwatch.StartNew();
        // Both timestamps start at dispatch time. LastProgressUtcTicks advances after preparation
        // and on every streamed chunk, which gives the heartbeat a measure of the time since the
        // last progress.
        var heartbeatState = new SessionExecutionHeartbeatState
        {
            StartedAtUtc = DateTimeOffset.UtcNow,
            LastProgressUtcTicks = DateTimeOffset.UtcNow.UtcTicks
        };
        // The heartbeat is stopped by cancelling this source in the finally, before its task is
        // awaited.
        using var heartbeatCts = new CancellationTokenSource();
        Task? processingHeartbeatTask = null;
        try
        {
            // Work-run tracking and notifications start before preparation; the finally ends both
            // on every exit from this try.
            await BeginAgentWorkRunSafelyAsync(run.RunId);
            StartNotificationsForRun(runtimeComponent);
            await runtimeComponent.PrepareExecutionAsync(
                session,
                pendingMessage,
                executionRoute,
                effectiveToken);
            // Preparation can take time, so progress is stamped here to keep that time from
            // counting as a stall.
            heartbeatState.LastProgressUtcTicks = DateTimeOffset.UtcNow.UtcTicks;
            var writableSystemMessage = await TryResolveExecutionSystemMessageForNewCessionAsync(
                executionRoute,
                effectiveToken);
            var imageExecutionContexts = await BuildExecutionImageContextsAsync(queuedUserMessage);
            // The system message is extended with image contexts for the chosen executor type
            // before it is handed to the executor stream.
            writableSystemMessage = EnrichSystemMessageWithChatImages(
                writableSystemMessage,
                executionRoute.ExecutorType,
                imageExecutionContexts);
            run.ExecutorType = executionRoute.ExecutorType;
            // The executor grain is addressed by executor type together with the session's current
            // CessionId.
            var executorGrain = _executorGrainFactory.GetExecutorGrain(
                executionRoute.ExecutorType,
                _state.State.CessionId);
            _logger.LogInformation(
                "Dispatching executor grain for session {SessionId}: cessionId={CessionId}, executorType={ExecutorType}, provider={ProviderName}, association={AssociationType}, stageKey={StageKey}, selectionSource={SelectionSource}, heroId={HeroId}, workingDirectory={WorkingDirectory}",
                sessionId.Value,
                _state.State.CessionId.Value,
                executionRoute.ExecutorType,
                providerName,
                pendingMessage.AssociationType,
                executionRoute.StageKeyForLog,
                executionRoute.SelectionSource,
                executionRoute.HeroId ?? "(none)",
                session.WorkingDirectory);
            var supportsInteractiveUserInput = await IsInteractiveControlEnabledForDispatchAsync(
                executionRoute.ExecutorType,
                effectiveToken);
            // Interactive input is allowed only through the policy, which weighs executor type,
            // session type, association, the message's own request and whether the executor
            // supports it.
            var allowInteractiveUserInput = InteractiveUserInputPolicy.IsAllowed(
                executionRoute.ExecutorType,
                session.Type,
                pendingMessage.AssociationType,
                pendingMessage.InteractiveUserInput,
                supportsInteractiveUserInput);
            // The prompt gets the image count, so a message whose only content is images can still
            // produce an execution prompt.
            var messageStream = _executorGrainFactory.CreateExecutorSessionMessageStream(
                executorGrain,
                executionRoute.ExecutorType,
                WithImageOnlyExecutionPrompt(pendingMessage, imageExecutionContexts.Count),
                executionRoute.HeroId,
                executionRoute.HeroSnapshot,
                writableSystemMessage,
                effectiveToken,
                this,
                allowInteractiveUserInput);
            _logger.LogInformation(
                "Session {SessionId} executing message with executor {ExecutorType} and execution CessionId {CessionId} (association: {AssociationType}, stageKey: {StageKey}, selectionSource: {SelectionSource}, heroId: {HeroId})",
                sessionId.Value,
                executionRoute.ExecutorType,
                _state.State.CessionId.Value,
                pendingMessage.AssociationType,
                executionRoute.StageKeyForLog,
                executionRoute.SelectionSource,
                executionRoute.HeroId ?? "(none)");

            // IsProcessing and its start time are persisted before the heartbeat starts and the
            // handler runs.
            _state.State.IsProcessing = true;
            _state.State.ProcessingStartedAt = DateTime.UtcNow;
            await _state.WriteStateAsync();

            // `_runStartedAt` is set before activity is reported; the success, cancellation and
            // generic failure paths reset it to null before reporting again.
            _runStartedAt = DateTime.UtcNow;
            await ReportSessionActivityAsync(sessionId);

            // The chunk counter is read through Volatile.Read because the streaming callback
            // updates it with Interlocked from within the handler's processing.
            processingHeartbeatTask = StartProcessingHeartbeatAsync(
                sessionId,
                pendingMessage,
                executionRoute,
                heartbeatState,
                () => Volatile.Read(ref streamedChunks),
                heartbeatCts.Token);

            // The handler consumes the executor stream and invokes the callback for each stored
            // message, returning its own chunk total for the completion.
            totalChunks = await handler.ProcessMessageAsync(
                pendingMessage,
                messageStream,
                async sessionMessage =>
                {
                    Interlocked.Increment(ref streamedChunks);
                    heartbeatState.LastProgressUtcTicks = DateTimeOffset.UtcNow.UtcTicks;
                    // Each stored message of the turn streams to the session's clients as one
                    // chunk; the completion below counts them.
                    await _messageService.SendToSessionAsync(
                        sessionId,
                        MessageStreamingDto.CreateSingle(MessagePayloadMapper.ToMessageResponseDto(sessionMessage)));
                },
                effectiveToken);

            // A failed seal is routed into the cancellation branch below, so clients get an
            // IsCancelled completion rather than a success.
            if (!run.TrySeal())
            {
                throw new OperationCanceledException(effectiveToken);
            }
            await _state.WriteStateAsync(effectiveToken);

            // Completion handling receives `currentPendingMessage` and the handler's chunk total,
            // run against a freshly loaded session.
            await _serviceProvider.RunInUoWAsync<SessionGrainDbService, bool>(async dbSvc =>
                await handler.OnMessageCompletedAsync(await dbSvc.SessionGrainGetAsync(sessionId), currentPendingMessage, totalChunks));
            // 处理结束时释放会话(IsProcessing = false)
            var isReleased = await _serviceProvider.RunInUoWAsync<SessionGrainDbService, bool>(dbSvc => dbSvc.SetSessionActiveAsync(sessionId, false));
            var updatedSession = await _serviceProvider.RunInUoWAsync<SessionGrainDbService, Session>(dbSvc => dbSvc.SessionGrainGetAsync(sessionId));

            // 提案续接的运行不发送生命周期广播
            var isHeroContinuationRun = session.Type == SessionType.Proposal &&
                currentPendingMessage.Continuation is not null;
            // Proposal continuation runs skip the lifecycle completion and the
            // post-state publish.
            if (!isHeroContinuationRun)
            {
                await TryEmitLifecycleCompletionAsync(updatedSession, currentPendingMessage, isReleased);
            }

            var isActiveDeactivated = await _serviceProvider.RunInUoWAsync<SessionGrainDbService, bool>(dbSvc => dbSvc.SetSessionActiveAsync(sessionId, false));
            // The run start is cleared before activity is reported, so the report reflects that no
            // run is in progress.
            _runStartedAt = null;
            await ReportSessionActivityAsync(sessionId);

            // 释放并发槽位
            ReleaseRunSlot(run);
            isDeactivated = true;
            _logger.LogInformation("Session {SessionId} decremented active count on processing complete", sessionId.Value);

            await TryReportDailyAchievementConcurrencyAsync(sessionId);

            _logger.LogInformation("Session {SessionId} processing completed, deactivated: {IsActiveDeactivated}",
                sessionId.Value, isActiveDeactivated);

            agentStopwatch.Stop();
            // With no execution error recorded, the outcome is "success" with no error type;
            // otherwise it is "failure" tagged "provider_error".
            exectrace?.RecordAgentOutcome(
                agentTelemetryContext,
                agentStopwatch.Elapsed,
                executionError is null ? "success" : "failure",
                executionError is null ? null : "provider_error");

            // The success completion carries the handler's chunk total and the executor type.
            var completedDto = MessageCompletedDto.Create(sessionId, totalChunks, executionRoute.ExecutorType);
            completedDto.RunId = run.RunId;
            completedDto.Error = executionError;
            await _messageService.SendToSessionAsync(sessionId, completedDto);

            // 广播会话游标更新，让会话列表徽标与会话内一样实时刷新
            await BroadcastSessionUpdatedAsync(sessionId);

            // Orleans post-state actions: publish best-effort hook. Failures MUST NOT
            // affect the run or any reconciliation already written above.
            if (isReleased && executionError is null && !isHeroContinuationRun)
            {
                try
                {
                    await PostStateActionPublisher.PublishAsync(
                        new PostStateActions.SessionStateReachedEvent(
                            sessionId,
                            session.Type,
                            session.Status,
                            updatedSession.Status,
                            PostStateActions.RunOutcome.Succeeded,
                            run.RunId,
                            "session-run-completed"));
                }
                catch (Exception ex)
                {
                    _logger.LogWarning(
                        ex,
                        "Post-state publish failed for session {SessionId}; the run is unaffected",
                        sessionId.Value);
                }
            }
        }
        catch (ClaudeResponseParseFailureException parseEx)
        {
            // A parse failure is not rethrown: clients get the exception's user-facing message,
            // and the finally releases the session because `isDeactivated` is still false.
            _logger.LogError(
                parseEx,
                "Claude execution terminated due to parse failure for session {SessionId} after {TotalChunks} chunks",
                sessionId.Value,
                totalChunks);

            var dto = MessageCompletedDto.Create(sessionId, totalChunks, executionRoute.ExecutorType);
            dto.RunId = run.RunId;
            dto.Error = parseEx.UserMessage;
            await _messageService.SendToSessionAsync(sessionId, dto);

            agentStopwatch.Stop();
            exectrace?.RecordAgentOutcome(
                agentTelemetryContext,
                agentStopwatch.Elapsed,
                "failure",
                "parse_failure");

            await ReportSessionFailureAsync(sessionId);
        }
        catch (OperationCanceledException)
        {
            _logger.LogInformation(
                "Message processing cancelled for session {SessionId} after {TotalChunks} chunks",
                sessionId.Value,
                totalChunks);

            // Pending questions are marked cancelled only when the token was actually cancelled,
            // so a failed seal with a live token leaves them as they are.
            if (effectiveToken.IsCancellationRequested)
            {
                await MarkRunQuestionsCancelledAsync(run.RunId);
            }

            var dto = MessageCompletedDto.Create(sessionId, totalChunks, executionRoute.ExecutorType);
            dto.RunId = run.RunId;
            dto.IsCancelled = true;
            await _messageService.SendToSessionAsync(sessionId, dto);

            agentStopwatch.Stop();
            exectrace?.RecordAgentOutcome(
                agentTelemetryContext,
                agentStopwatch.Elapsed,
                "cancelled",
                "cancelled");

            _runStartedAt = null;

            // An explicit cancel request applies stop effects, which take over the release, so the
            // finally skips it; any other cancellation only reports activity and leaves the
            // release to the finally.
            if (run.CancelRequested)
            {
                await ApplyStopEffectsAsync(sessionId, run);
                isDeactivated = true;
            }
            else
            {
                await ReportSessionActivityAsync(sessionId);
            }
        }
        catch (Exception ex)
        {
            // Unexpected failures notify clients and record a normalized error type, then rethrow
            // after the finally has run.
            _logger.LogError(ex, "Failed to process message for session {SessionId}", sessionId.Value);

            var dto = MessageCompletedDto.Create(sessionId, totalChunks, executionRoute.ExecutorType);
            dto.RunId = run.RunId;
            dto.Error = $"Failed to process execution: {ex.Message}";
            await _messageService.SendToSessionAsync(sessionId, dto);

            agentStopwatch.Stop();
            exectrace?.RecordAgentOutcome(
                agentTelemetryContext,
                agentStopwatch.Elapsed,
                "failure",
                CalsaBexTelemetryTagNormalizer.NormalizeErrorType(ex));

            _runStartedAt = null;

            await ReportSessionFailureAsync(sessionId);
            throw;
        }
        finally
        {
            // Teardown order matters: work-run tracking and notifications end and unresolved
            // steers are settled, then the heartbeat is cancelled and awaited before the executor
            // type is cleared and the reply wait ends.
            await EndAgentWorkRunAsync(run.RunId);
            await StopNotificationsForRunAsync(true);
            await SettleUnresolvedSteersAtRunEndAsync();
            heartbeatCts.Cancel();
            if (processingHeartbeatTask is not null)
            {
                await AwaitHeartbeatCompletionAsync(processingHeartbeatTask);
            }
            // The persisted executor type is cleared on every exit from the dispatch try, so after
            // the method returns it no longer names this run's executor.
            if (_state.State.CurrentExecutorType is not null)
            {
                _state.State.CurrentExecutorType = null;
                await _state.WriteStateAsync();
            }
            await EndWaitingForReplyAtRunEndAsync(sessionId);
            // This covers every path that did not already release: parse failures, cancellations
            // without a stop request and rethrown failures.
            if (!isDeactivated)
            {
                await EnsureSessionReleasedAsync(sessionId);
                await BroadcastSessionUpdatedAsync(sessionId);
            }
        }
    }
}
