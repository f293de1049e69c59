/*
 * Handles stopping a session's active run, working out which executor should receive a cancel,
 * rotating the execution context id, running per-run notification ticks, and answering queue,
 * status and session-snapshot queries. Cancellation loads the session from the database, resolves
 * an executor type, sends the cancel through the executor grain factory, then waits on the
 * captured run until it reaches a terminal state. These members share the persisted grain state in
 * _state.State, the active run in _activeRun and the tick scope in _notificationRunScope. Most
 * public methods call EnsureStateInitializedAsync before they read state, and context rotation
 * writes grain state before it updates the database.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Volo.Abp;
using Volo.Abp.DependencyInjection;
using CalsaBex.DomainServices;
using CalsaBex.SignalR;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.Models;
using Microsoft.Extensions.Logging;
using Orleans;
using Orleans.Runtime;

namespace CalsaBex.Orleans;

/// <summary>
/// 单个 Agent 会话的 Orleans Grain，负责会话本身的路由、状态、队列与生命周期。
/// </summary>
internal partial class SessionGrain : Grain, ISessionGrain, IResettableGrain, IExecutorStreamMapper
{
    /// <summary>
    /// 请求停止当前运行中的执行器，并等待它优雅退出（例如把未完成的工具调用标记为终态）。
    /// 会话当前状态保持不变；取消语义已与状态变更拆分，
    /// <see cref="SessionCancelResult"/> 会报告请求是否被接受以及运行是否已终态。
    /// </summary>
    public async Task<SessionCancelResult> CancelSessionAsync()
    {
        // State has to be initialized first, because the session id read next comes from it.
        await EnsureStateInitializedAsync();

        var sessionId = _state.State.SessionId;
        _logger.LogInformation("Cancelling current message for session {SessionId}", sessionId.Value);

        // Cancellation must not drain the pending queue. Pending steer and queue messages survive a stop and execute on recovery.
        var pendingCount = _state.State.PendingMessages.Count;

        // The database session supplies the type, metadata and status that executor resolution
        // needs when no executor type has been persisted.
        var session = await Microsoft.Extensions.DependencyInjection.ServiceProviderExtensions.RunInUoWAsync(_serviceProvider, (SessionGrainDbService s) => s.SessionGrainGetAsync(sessionId));
        var executorType = await ResolveExecutorTypeForCancellationAsync(session);
        // A null result throws before anything is dispatched or applied, so neither the run nor
        // the pending queue is touched.
        if (executorType is null)
        {
            throw new InvalidOperationException(
                $"Unable to resolve the active executor for session {sessionId.Value}. Cancellation was not dispatched.");
        }

        // Reads the field once, so every later check and the returned RunId refer to the same run
        // even if the field is replaced while this method awaits.
        var activeRun = _activeRun;
        if (activeRun is null)
        {
            // 没有活跃运行时仍将取消请求下发给执行器，
            // 让执行器有机会清理它自己的运行状态。
            await _executorGrainFactory.CancelExecutorAsync(executorType.Value, _state.State.CessionId);
            // With no run there is no loop to settle the stopped state, so the stop effects are
            // applied here directly.
            await ApplyStopEffectsAsync(sessionId, run: null);
            _logger.LogInformation(
                "Session {SessionId} cancel found no active run via executor {ExecutorType}. Pending messages preserved: {PendingCount}",
                sessionId.Value,
                executorType.Value,
                pendingCount);
            // No run exists, so RunId is left unset and the cancel counts as finished at once.
            return new SessionCancelResult
            {
                IsTerminal = true
            };
        }

        // 标记为正在停止——收到完成事件后会尽快结算状态。
        if (!activeRun.TryRequestStop())
        {
            // 已有一次停止正在处理。等待该次运行进入终态，
            // 让调用方能感知取消的最终结果。
            var alreadyTerminal = await WaitForRunTerminalAsync(activeRun);
            // A repeated stop does not send a second cancel to the executor; it only reports
            // whether the run settled during the wait.
            return new SessionCancelResult
            {
                RunId = activeRun.RunId,
                IsTerminal = alreadyTerminal
            };
        }

        _logger.LogInformation(
            "Stop requested for run {RunId} of session {SessionId} via executor {ExecutorType}. Pending messages preserved: {PendingCount}",
            activeRun.RunId,
            sessionId.Value,
            executorType.Value,
            pendingCount);

        // The run is flagged as stopping before the executor is told, so the completion that
        // follows is already seen as a stop.
        await _executorGrainFactory.CancelExecutorAsync(executorType.Value, _state.State.CessionId);

        // Stop acceptance alone is not enough: the active loop only applies the stopped state after its queued work reaches SessionGrain.
        var terminal = await WaitForRunTerminalAsync(activeRun);
        // IsTerminal carries whatever WaitForRunTerminalAsync reported, so a caller can tell an
        // accepted stop from one that has also settled.
        return new SessionCancelResult
        {
            RunId = activeRun.RunId,
            IsTerminal = terminal
        };
    }

    /// <summary>
    /// 解析取消请求应发往的执行器。优先消费已持久化的 <see cref="SessionState.CurrentExecutorType"/>；
    /// 缺失时，聊天会话先取已绑定的 ChatHero，再按元数据中的 Hero 解析；
    /// 最后按当前阶段的 Hero 选择映射解析。解析结果不会写回 state。
    /// 解析不到时返回 null，由调用方处理，避免误广播到所有执行器。
    /// </summary>
    private async Task<AIProviderType?> ResolveExecutorTypeForCancellationAsync(DomainServices.Session session)
    {
        // A persisted executor type wins over every fallback below.
        if (_state.State.CurrentExecutorType is { } persistedExecutorType)
        {
            return persistedExecutorType;
        }

        if (session.Type == SessionType.Chat)
        {
            // For chat sessions, the bound hero's executor type comes before a hero lookup.
            if (_state.State.ChatHero?.ExecutorType is { } chatExecutorType)
            {
                return chatExecutorType;
            }

            // The hero id may be absent from the metadata; whatever comes back here is passed on
            // to the create-time resolver.
            var chatHeroId = GetChatHeroIdFromSessionMetadata(session.Metadata);
            var resolved = await ResolveChatHeroForCreateAsync(chatHeroId);
            if (resolved is not null)
            {
                return resolved.ExecutorType;
            }
        }

        // The stage key is derived with no message association, from the session type, its current
        // status and the previous status used in responses.
        ProposalStageExecutorKey? executorStage =
            SessionExecutorSelectionResolver.ResolveStageKey(
                MessageAssociationType.None,
                session.Type,
                session.Status,
                SessionRuntimeState.ResolvePreviousStatusForResponse(session));
        // If there is no stage key, or no hero selection is stored for that key, resolution falls
        // through to null.
        if (executorStage is { } stageKey &&
            _state.State.StageHeroSelectionMapByStageKey.TryGetValue(stageKey, out var selection))
        {
            return selection.ExecutorType;
        }

        return null;
    }

    public async Task ArchiveProposalAsync(SessionId sessionId, ArchiveProposalOperationOptions? options = null)
    {
        await ProposalSessionComponent.ArchiveProposalAsync(sessionId, options);
    }

    /// <summary>
    /// Returns true when either the legacy-state cleanup or the map sync changed something. For
    /// example, cleanup changed but sync unchanged still returns true, without the log line.
    /// Nothing is written to storage here.
    /// </summary>
    internal bool UpdateStageExecutorMap(ProposalStageExecutorKey? stage, AIProviderType executorType)
    {
        var changed = SessionExecutorSelectionResolver.CleanupLegacyExecutorState(_state.State);
        var updated = SessionExecutorSelectionResolver.SyncStageExecutorMap(
            _state.State.StageExecutorMapByStageKey,
            stage,
            executorType,
            DateTime.UtcNow);

        if (updated)
        {
            // A null stage is logged as "none" instead of a storage key.
            var stageName = stage is { } key ? SessionExecutorSelectionResolver.ToStorageKey(key) : "none";
            _logger.LogInformation(
                "Updated stage executor map for session {SessionId}, stage '{Stage}', executor: {Executor}",
                _state.State.SessionId.Value,
                stageName,
                executorType);
            return true;
        }

        return changed;
    }

    internal bool UpdateStageHeroSelectionMap(ProposalStageExecutorKey? stage, StageHeroSelectionDto selection)
    {
        // Both calls run before they are combined, so the cleanup and the map sync each always
        // execute.
        var changed = SessionExecutorSelectionResolver.CleanupLegacyExecutorState(_state.State);
        var updated = SessionExecutorSelectionResolver.SyncStageHeroSelectionMap(
            _state.State.StageHeroSelectionMapByStageKey,
            stage,
            selection);

        return changed || updated;
    }

    internal bool UpdateChatHero(ChatHeroSummaryDto chatHero)
    {
        var changed = SessionExecutorSelectionResolver.CleanupLegacyExecutorState(_state.State);
        var current = _state.State.ChatHero;
        // The comparison is field by field and null-aware: two null heroes count as equal, and a
        // hero with the same HeroId but a different Icon is still replaced.
        if (current?.HeroId == chatHero?.HeroId &&
            current?.Name == chatHero?.Name &&
            current?.Description == chatHero?.Description &&
            current?.Icon == chatHero?.Icon &&
            current?.ExecutorType == chatHero?.ExecutorType)
        {
            return changed;
        }

        // Only the in-memory state changes; a true result tells the caller there is something to
        // persist.
        _state.State.ChatHero = chatHero;
        _logger.LogInformation(
            "Updated chat hero binding for session {SessionId} to {HeroId}",
            _state.State.SessionId.Value,
            chatHero?.HeroId ?? "(none)");
        return true;
    }

    public async Task ArchiveChatAsync(SessionId sessionId)
    {
        await ChatSessionComponent.ArchiveChatAsync(sessionId);
    }

    /// <summary>
    /// Replaces the execution CessionId for a proposal phase and returns both the old id and the
    /// new one. Unlike UpdateCessionIdAsync, no feedback message is posted to the conversation.
    /// </summary>
    internal async Task<ProposalPhaseContextTransition> RotateProposalPhaseExecutionContextAsync(
        ProposalStageExecutorKey phase,
        AIProviderType executorType,
        CancellationToken cancellationToken = default)
    {
        await EnsureStateInitializedAsync(cancellationToken);

        var oldCessionId = _state.State.CessionId;
        var newCessionId = CessionId.New();
        var phaseName = SessionExecutorSelectionResolver.ToStorageKey(phase);
        _logger.LogInformation(
            "Rotating proposal phase execution context for container session {SessionId}. Phase {Phase}, executor {ExecutorType}, archived execution CessionId {OldCessionId}, new execution CessionId {NewCessionId}",
            _state.State.SessionId.Value,
            phaseName,
            executorType,
            oldCessionId.Value,
            newCessionId.Value);

        // The grain state is written before the database row is updated, so a failure in the
        // database step leaves the grain already holding the new id.
        _state.State.CessionId = newCessionId;
        await _state.WriteStateAsync(cancellationToken);

        await Microsoft.Extensions.DependencyInjection.ServiceProviderExtensions.RunInUoWAsync(
            _serviceProvider,
            async (SessionGrainDbService s) =>
            {
                await s.UpdateCessionIdAsync(_state.State.SessionId, newCessionId);
            });

        _logger.LogInformation(
            "Persisted proposal phase execution context for container session {SessionId}. Phase {Phase}, executor {ExecutorType}, active execution CessionId {NewCessionId}",
            _state.State.SessionId.Value,
            phaseName,
            executorType,
            newCessionId.Value);

        return new ProposalPhaseContextTransition(
            _state.State.SessionId,
            phase,
            oldCessionId,
            newCessionId,
            executorType);
    }

    /// <summary>
    /// 更新 CessionId 并同步到数据库。
    /// </summary>
    /// <returns>新生成的 CessionId</returns>
    public async Task<CessionId> UpdateCessionIdAsync()
    {
        // Rotates the CessionId in three separate steps: the grain state write, the database
        // update, and a user-visible feedback message.
        await EnsureStateInitializedAsync();

        var previousCessionId = _state.State.CessionId;
        // 生成新的 CessionId
        var newCessionId = CessionId.New();

        _logger.LogInformation(
            "Updating CessionId for session {SessionId} from {OldCessionId} to {NewCessionId}",
            _state.State.SessionId.Value,
            previousCessionId.Value,
            newCessionId.Value);

        _state.State.CessionId = newCessionId;
        await _state.WriteStateAsync();

        // 持久化到数据库
        await Microsoft.Extensions.DependencyInjection.ServiceProviderExtensions.RunInUoWAsync(_serviceProvider, async (SessionGrainDbService s) =>
        {
            await s.UpdateCessionIdAsync(_state.State.SessionId, newCessionId);
        });

        // The feedback message goes out in its own unit of work, after the CessionId update has
        // completed in the previous one.
        await Microsoft.Extensions.DependencyInjection.ServiceProviderExtensions.RunInUoWAsync(_serviceProvider, async (SessionGrainDbService s) =>
        {
            await s.SendInitializationUserMessageAsync(
                _state.State.SessionId,
                BuildClearContextFeedbackMessage(previousCessionId, newCessionId));
        });

        _logger.LogInformation(
            "Successfully updated CessionId for session {SessionId} to {NewCessionId}",
            _state.State.SessionId.Value,
            newCessionId.Value);

        return newCessionId;
    }

    /// <summary>
    /// Builds a Markdown notice that shows the old and the new CessionId as inline code.
    /// </summary>
    private static string BuildClearContextFeedbackMessage(CessionId previousCessionId, CessionId newCessionId)
    {
        return
            $"**上下文已切换完成**\n\n" +
            $"当前会话已经切换到新的执行上下文，后续对话将使用新的 CessionId。\n\n" +
            $"- 旧 CessionId: `{previousCessionId.Value}`\n" +
            $"- 新 CessionId: `{newCessionId.Value}`";
    }

    /// <summary>
    /// Created on first use and then reused; it captures the SessionId that is current at that
    /// moment.
    /// </summary>
    private SessionNotificationChannel NotificationChannel =>
        _notificationChannel ??= new SessionNotificationChannel(_state.State.SessionId, _messageService, _logger);

    /// <summary>
    /// Reads every notification source once through the static reader, independent of any running
    /// tick scope. A runtime component with no sources returns an empty list without a read.
    /// </summary>
    public async Task<List<SessionNotificationDto>> GetNotificationsAsync()
    {
        var runtimeComponent = await ResolveCurrentRuntimeComponentAsync();
        var sources = runtimeComponent.NotificationSources;
        if (sources.Count == 0)
        {
            return [];
        }

        return await SessionNotificationChannel.ReadAllAsync(
            _state.State.SessionId,
            sources,
            _logger,
            CancellationToken.None);
    }

    internal static bool HasNotificationSources(ISessionRuntimeComponent runtimeComponent) =>
        runtimeComponent.NotificationSources.Count > 0;

    /// <summary>
    /// Any scope left from an earlier run is disposed before a new one starts. Failures are logged
    /// and swallowed, so notifications can never stop a run from going ahead.
    /// </summary>
    private void StartNotificationsForRun(ISessionRuntimeComponent runtimeComponent)
    {
        try
        {
            if (!HasNotificationSources(runtimeComponent))
            {
                return;
            }

            var sources = runtimeComponent.NotificationSources;
            _notificationRunScope?.Dispose();
            var scope = new SessionNotificationRunScope(
                NotificationChannel,
                sources,
                NotificationTickInterval,
                _state.State.SessionId,
                _logger);
            scope.Start();
            // The field is assigned only after Start returns without throwing.
            _notificationRunScope = scope;
        }
        catch (Exception ex)
        {
            _logger.LogWarning(
                ex,
                "Failed to start notification ticks for session {SessionId}; the run is unaffected",
                _state.State.SessionId.Value);
        }
    }

    private async Task StopNotificationsForRunAsync(bool publishFinalRead)
    {
        // The field is cleared before the await, so a second call made while stopping finds null
        // and returns at once.
        var scope = _notificationRunScope;
        _notificationRunScope = null;
        if (scope is null)
        {
            return;
        }

        try
        {
            await scope.StopAsync(publishFinalRead);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Failed to end notification ticks for session {SessionId}", _state.State.SessionId.Value);
        }
        finally
        {
            // The scope is disposed even when StopAsync throws.
            scope.Dispose();
        }
    }

    public async Task GenerateProposalAsync(SessionId sessionId, GenerateProposalOperationOptions? options = null)
    {
        await ProposalSessionComponent.GenerateProposalAsync(sessionId, options);
    }

    public async Task ExecuteProposalAsync(SessionId sessionId, ExecuteProposalOperationOptions? options = null)
    {
        await ProposalSessionComponent.ExecuteProposalAsync(sessionId, options);
    }

    public async Task ProcessAnnotationsAsync(AnnotationSubmissionDto annotations)
    {
        await ProposalSessionComponent.ProcessAnnotationsAsync(annotations);
    }

    public async Task InitializeAsync()
    {
        await EnsureStateInitializedAsync();
    }

    public Task<SessionResponseDto> GetSessionResponseAsync()
    {
        return BuildSessionResponseAsync();
    }

    private async Task<SessionResponseDto> BuildSessionResponseAsync()
    {
        await EnsureStateInitializedAsync();

        var session = await Microsoft.Extensions.DependencyInjection.ServiceProviderExtensions.RunInUoWAsync(_serviceProvider, (SessionGrainDbService s) =>
            s.SessionGrainGetAsync(_state.State.SessionId));
        // Records the session's type against its id in the route cache each time a response is
        // built.
        SessionRouteCache.Remember(session.Id, session.Type);

        var project = await Microsoft.Extensions.DependencyInjection.ServiceProviderExtensions.RunInUoWAsync(
            _serviceProvider,
            (SessionGrainDbService s) => s.GetProjectAsync(session.ProjectId));
        // A missing project is reported as a business error logged at warning level, not as a
        // crash.
        if (project is null)
        {
            throw new BusinessException("CalsaBex.Project.NotFound",
                $"Project with ID '{session.ProjectId.Value}' not found", logLevel: LogLevel.Warning);
        }

        // Executor state is brought to canonical form before ChatHero is read, so the response
        // shows the persisted binding.
        await PersistCanonicalExecutorStateIfNeededAsync();
        var chatHero = _state.State.ChatHero;
        var chatExecutorType = chatHero?.ExecutorType;
        var scheduledSummary = BuildScheduledSummary(session.Status == SessionStatus.Archived);

        // Archived sessions report zero pending messages and null queue lists. Previews keep the
        // first 100 characters, so a 250-character message shows characters 0 to 99. Pending
        // indices follow queue order, which is what CancelPendingMessageAsync expects; scheduled
        // indices are positions after sorting by due time and then creation time.
        var responseDto = new SessionResponseDto
        {
            SessionId = session.Id,
            Title = session.Title,
            Description = session.Description,
            ChiefComplaint = session.ChiefComplaint,
            Type = session.Type,
            Status = session.Status,
            Code = session.Code.Value,
            // IsActive 是派生字段（见 SessionRuntimeState.IsActiveForSummary），保留旧 DTO 形状给现有客户端
            IsActive = SessionRuntimeState.IsActiveForSummary(session),
            PreviousStatus = SessionRuntimeState.ResolvePreviousStatusForResponse(session),
            LastActiveAt = session.LastActiveAt,
            ProjectId = session.ProjectId,
            ProposalName = session.ProposalName,
            ProjectName = project.Name,
            ProjectPath = project.Path,
            IsMonoSpecs = false,
            PendingMessageCount = session.Status == SessionStatus.Archived ? 0 : _state.State.PendingMessages.Count,
            // 归档会话不回传队列。
            QueueMessages = session.Status == SessionStatus.Archived
                ? null
                : _state.State.PendingMessages.Select((message, index) => new QueueMessageSummaryDto
                {
                    Index = index,
                    Mode = (int)message.Mode,
                    QueuedAt = message.QueuedAt,
                    ContentPreview = message.Message.Length > 100
                        ? message.Message[..100]
                        : message.Message,
                    ExecutionMessageId = message.ExecutionMessageId,
                    CanSteer = SessionSteerEligibility.CanSteer(message)
                }).ToList(),
            ScheduledMessages = session.Status == SessionStatus.Archived
                ? null
                : _state.State.ScheduledMessages
                    .OrderBy(message => message.DueAtUtc)
                    .ThenBy(message => message.CreatedAt)
                    .Select((message, index) => new QueueMessageSummaryDto
                    {
                        Index = index,
                        Mode = (int)message.Mode,
                        QueuedAt = message.CreatedAt,
                        ContentPreview = message.Content.Length > 100
                            ? message.Content[..100]
                            : message.Content,
                        CanSteer = false,
                        Scheduled = true,
                        DueAtUtc = message.DueAtUtc,
                        ScheduledMessageId = message.Id
                    })
                    .ToList(),
            ScheduledMessageCount = scheduledSummary.Count,
            NextScheduledAtUtc = scheduledSummary.NextDueAtUtc,
            WorkingDirectory = session.WorkingDirectory,
            Metadata = session.Metadata,
            ChatHero = chatHero,
            ChatExecutorType = chatExecutorType,
            RuntimeModelLabel = ResolveRuntimeModelLabel(session.Type, chatHero, chatExecutorType),
            ProcessingStartedAt = _state.State.ProcessingStartedAt
        };

        // The runtime component adds to the response only after every base field is set, so it can
        // also override them.
        await GetRuntimeComponent(session.Type).EnrichSessionResponseAsync(session, project, responseDto);

        return responseDto;
    }

    public async Task<ProposalNameCorrectionSessionSnapshot?> GetProposalNameCorrectionSnapshotAsync()
    {
        await EnsureStateInitializedAsync();

        return await Microsoft.Extensions.DependencyInjection.ServiceProviderExtensions.RunInUoWAsync(
            _serviceProvider,
            (SessionGrainDbService s) => s.GetProposalNameCorrectionSnapshotAsync(_state.State.SessionId));
    }

    /// <summary>
    /// 基于同一份会话真相正规化指定方案阶段的 Hero 选择契约。
    /// docs-writing 与收藏 Hero 通过同一条链路，不会各自漂移。
    /// </summary>
    Task<StageHeroSelectionDto?> ISessionGrain.ResolveProposalStageSelectionAsync(
        ProposalStageExecutorKey stageKey,
        string? requestedHeroId)
    {
        // The explicit interface member forwards to the grain's own resolver, so all callers share
        // one resolution path.
        return ResolveProposalStageSelectionAsync(stageKey, requestedHeroId);
    }

    /// <summary>
    /// Does not call EnsureStateInitializedAsync; it only fills SessionId from the grain key when
    /// it is unset, and it answers synchronously from in-memory state.
    /// </summary>
    public Task<QueueStatusInfo> GetQueueStatusAsync()
    {
        if (!_state.State.SessionId.IsInitialized())
        {
            _state.State.SessionId = SessionId.From(this.GetPrimaryKeyString());
        }

        var items = new List<QueueMessageSummary>();
        var index = 0;
        foreach (var message in _state.State.PendingMessages)
        {
            items.Add(new QueueMessageSummary
            {
                Index = index++,
                Mode = message.Mode,
                QueuedAt = message.QueuedAt,
                ContentPreview = message.Message.Length > 100
                    ? message.Message[..100]
                    : message.Message,
                ExecutionMessageId = message.ExecutionMessageId,
                CanSteer = SessionSteerEligibility.CanSteer(message)
            });
        }

        // Scheduled items use the same ordering as the session response, so the two views list
        // them alike.
        var scheduledItems = _state.State.ScheduledMessages
            .OrderBy(message => message.DueAtUtc)
            .ThenBy(message => message.CreatedAt)
            .Select(message => ToScheduledMessageSummary(message))
            .ToList();

        return Task.FromResult(new QueueStatusInfo
        {
            Count = _state.State.PendingMessages.Count,
            Messages = items,
            ScheduledMessages = scheduledItems
        });
    }

    /// <summary>
    /// Like the other synchronous getters here, it only fills in SessionId from the grain key and
    /// reads memory without loading anything.
    /// </summary>
    public Task<int> GetPendingMessageCountAsync()
    {
        if (!_state.State.SessionId.IsInitialized())
        {
            _state.State.SessionId = SessionId.From(this.GetPrimaryKeyString());
        }

        return Task.FromResult(_state.State.PendingMessages.Count);
    }

    public Task<bool> GetProcessingStatusAsync()
    {
        if (!_state.State.SessionId.IsInitialized())
        {
            _state.State.SessionId = SessionId.From(this.GetPrimaryKeyString());
        }

        return Task.FromResult(_state.State.IsProcessing);
    }

    public Task<DateTime?> GetProcessingStartedAtAsync()
    {
        if (!_state.State.SessionId.IsInitialized())
        {
            _state.State.SessionId = SessionId.From(this.GetPrimaryKeyString());
        }

        return Task.FromResult(_state.State.ProcessingStartedAt);
    }

    /// <summary>
    /// Removes one pending message by its zero-based queue position. An out-of-range index,
    /// negative included, returns false and writes nothing. For example, queue [a, b, c] with index
    /// 1 becomes [a, c].
    /// </summary>
    public async Task<bool> CancelPendingMessageAsync(int queueIndex)
    {
        await EnsureStateInitializedAsync();

        var messages = _state.State.PendingMessages.ToList();
        if (queueIndex < 0 || queueIndex >= messages.Count)
        {
            _logger.LogWarning("Invalid queue index {QueueIndex} for session {SessionId}. Queue size: {QueueSize}",
                queueIndex, _state.State.SessionId.Value, messages.Count);
            return false;
        }

        var cancelledMessage = messages[queueIndex];
        messages.RemoveAt(queueIndex);

        // A queue cannot remove by position, so it is cleared and refilled from the copy, which
        // keeps the remaining messages in their order.
        _state.State.PendingMessages.Clear();
        foreach (var message in messages)
        {
            _state.State.PendingMessages.Enqueue(message);
        }

        await _state.WriteStateAsync();

        _logger.LogInformation(
            "Cancelled pending message at index {QueueIndex} for session {SessionId}. Mode: {Mode}, Content: {Content}. Remaining: {Count}",
            queueIndex, _state.State.SessionId.Value, cancelledMessage.Mode,
            cancelledMessage.Message, _state.State.PendingMessages.Count);

        // Clients are told only after the shortened queue has been persisted.
        await BroadcastSessionUpdatedAsync(_state.State.SessionId);

        return true;
    }
}
