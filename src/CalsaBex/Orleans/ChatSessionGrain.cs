/*
 * Implements the chat-specific session runtime component on top of a shared SessionRuntimeContext,
 * which owns the persisted state, logger, unit-of-work runner and messaging. Chat text becomes a
 * pending message that is queued on the context state and written. Later the runtime asks this
 * component for an execution route built from the resolved chat hero, and hands pending-message
 * handling to a ChatSessionHandler. Task initial messages are marked "dispatching" and then
 * "dispatched", optionally after a scheduled delay, and failures are logged and passed to the
 * context. Archiving checks the session type, interrupts waiting replies and updates the status,
 * then emits best-effort history before discarding scheduled messages and broadcasting.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Orleans;
using Orleans.Runtime;
using CalsaBex.DomainServices;
using CalsaBex.DomainServices.Contracts;
using CalsaBex.Models;
using CalsaBex.Orleans.Handlers;
using CalsaBex.Orleans.Models;
using Volo.Abp;
using Volo.Abp.Domain.Services;
using Volo.Abp.SimpleStateChecking;

namespace CalsaBex.Orleans;

/// <summary>
/// Chat 会话 Grain 实现。
/// </summary>
/// <remarks>
/// 初始化 Chat 会话运行时组件。
/// </remarks>
/// <param name="context">会话运行时上下文。</param>
internal sealed class ChatSessionGrain(SessionRuntimeContext context) : ISessionRuntimeComponent
{
    /// <summary>
    /// All state, logging and persistence go through this context; the component itself only adds
    /// the handler below.
    /// </summary>
    private SessionRuntimeContext _context = context;
    /// <summary>
    /// Created once per component from the context's logger and broadcast callback, then reused for
    /// every call to HandlePendingMessageAsync.
    /// </summary>
    private readonly ISessionHandler _handler = new ChatSessionHandler(context.Logger, context.BroadcastSessionUpdatedAsync);

    /// <summary>
    /// 会话类型。
    /// </summary>
    public SessionType SessionType => SessionType.Chat;

    /// <summary>
    /// 发送 Chat 消息（支持 Readonly 和 Edit 两种模式）。
    /// </summary>
    public async Task SendChatMessageAsync(
        string content,
        MessageMode mode,
        Dictionary<string, string>? metadata = null,
        bool interactiveUserInput = false)
    {
        // The state must be loaded before its pending queue is touched.
        await _context.EnsureStateInitializedAsync();

        // Only Readonly and Edit are accepted; any other value throws ArgumentException before
        // anything is queued or written. Chat messages always use MessageAssociationType.None.
        var pendingMessage = mode switch
        {
            MessageMode.Readonly => PendingMessage.ReadonlyWithAssociation(
                content,
                MessageAssociationType.None,
                metadata: metadata),
            MessageMode.Edit => PendingMessage.EditWithAssociation(
                content,
                MessageAssociationType.None,
                metadata: metadata),
            _ => throw new ArgumentException($"Invalid message mode: {mode}")
        };

        if (interactiveUserInput)
        {
            // The factories take no interactive flag, so it is set on a `with` copy of the record.
            pendingMessage = pendingMessage with { InteractiveUserInput = true };
        }

        // Queuing only changes in-memory state; the WriteStateAsync call at the end persists it.
        _context.State.PendingMessages.Enqueue(pendingMessage);

        _context.Logger.LogInformation(
            "Enqueued message for chat session {SessionId}, count: {Count}, mode: {Mode}, association: {Association}",
            _context.State.SessionId.Value,
            _context.State.PendingMessages.Count,
            mode,
            pendingMessage.AssociationType);

        // 持久化状态
        await _context.WriteStateAsync();
    }

    /// <summary>
    /// 解析执行路由（简化版 - 无依赖解析）。
    /// </summary>
    public async Task<SessionExecutionRoute?> ResolveExecutionRouteAsync(
        Session session,
        PendingMessage pendingMessage,
        CancellationToken token)
    {
        // A null result means no hero can execute. The client gets a completion message with the
        // error "no-executable-hero", and the caller gets a null route.
        var heroExecutionContext = await _context.ResolveChatHeroExecutionContextAsync(pendingMessage, token);
        if (heroExecutionContext == null)
        {
            var completionMessage = MessageCompletedDto.Create(session.Id, 0);
            completionMessage.Error = "no-executable-hero";
            await _context.MessageService.SendToSessionAsync(session.Id, completionMessage);
            return null;
        }

        var executionHeroSnapshot = await _context.ResolveChatExecutionHeroSnapshotAsync(
            pendingMessage,
            heroExecutionContext.Value);

        // Every route field except the third comes from the resolved hero context; the third is
        // left null, as chat resolves no dependencies.
        return new SessionExecutionRoute(
            heroExecutionContext.Value.ExecutorType,
            heroExecutionContext.Value.Model,
            null,
            heroExecutionContext.Value.Item1,
            executionHeroSnapshot);
    }

    /// <summary>
    /// 准备执行阶段（Chat 无需特殊准备）。
    /// </summary>
    public Task PrepareExecutionAsync(
        Session session,
        PendingMessage pendingMessage,
        SessionExecutionRoute route,
        CancellationToken token)
    {
        // Chat needs no preparation, so a completed task is returned.
        return Task.CompletedTask;
    }

    public async Task SendCalreroTaskInitialMessageAsync(CalreroTaskInitialMessageCommand command)
    {
        // Only the setup is guarded here. The immediate dispatch at the end runs outside this try
        // and reports its own failures inside DispatchCalreroTaskInitialMessageAsync.
        try
        {
            await _context.EnsureStateInitializedAsync();

            _context.Logger.LogInformation(
                "Starting CalreroTask initial message dispatch for session {SessionId}. PromptId={PromptId}, RepositoryPath={RepositoryPath}, HeroId={HeroId}",
                command.SessionId,
                command.PromptId ?? "(none)",
                command.RepositoryPath ?? "(root)",
                command.HeroId ?? "(none)");

            // The lifecycle is set to "dispatching" inside the try, so a failure here, in hero
            // hydration or in scheduling is reported through
            // ReportCalreroTaskDispatchFailureAsync.
            await _context.UpdateCalreroTaskDispatchLifecycleAsync(
                command,
                "dispatching");

            await TryHydrateCalreroTaskChatHeroAsync(command);

            // A null delay becomes 2000 ms. For example, null gives 2000, so a one-shot dispatch
            // is scheduled. A delay of 0 or less skips scheduling, and dispatch runs at once after
            // the try.
            var delayMilliseconds = command.DispatchDelayMilliseconds ?? 2000;
            if (delayMilliseconds > 0)
            {
                _context.ScheduleOneShot(
                    () => DispatchCalreroTaskInitialMessageAsync(command),
                    TimeSpan.FromMilliseconds(delayMilliseconds));
                // Returning here stops the immediate dispatch below from also running.
                return;
            }
        }
        catch (Exception ex)
        {
            await ReportCalreroTaskDispatchFailureAsync(command, ex);
            // A failed setup must not be followed by a dispatch.
            return;
        }

        await DispatchCalreroTaskInitialMessageAsync(command);
    }

    private async Task DispatchCalreroTaskInitialMessageAsync(CalreroTaskInitialMessageCommand command)
    {
        try
        {
            // The message is sent in Edit mode, with metadata that carries the trimmed hero id and
            // image refs. "dispatched" is recorded only after the message has been queued and the
            // state written.
            await SendChatMessageAsync(
                command.Content,
                MessageMode.Edit,
                CreateCalreroTaskPendingMessageMetadata(command));
            await _context.UpdateCalreroTaskDispatchLifecycleAsync(
                command,
                "dispatched");
            _context.Logger.LogInformation(
                "Successfully dispatched CalreroTask initial message for session {SessionId}",
                command.SessionId);
        }
        catch (Exception ex)
        {
            await ReportCalreroTaskDispatchFailureAsync(command, ex);
        }
    }

    private async Task ReportCalreroTaskDispatchFailureAsync(CalreroTaskInitialMessageCommand command, Exception ex)
    {
        // The failure is logged here; the context decides how the failed dispatch is recorded.
        _context.Logger.LogError(ex, "Failed to dispatch CalreroTask initial message for session {SessionId}", command.SessionId);
        await _context.HandleCalreroTaskDispatchFailureAsync(command, ex);
    }

    /// <summary>
    /// 归档聊天会话。
    /// 将会话状态从 Active 更改为 Archived。
    /// </summary>
    public async Task ArchiveChatAsync(SessionId sessionId)
    {
        await _context.EnsureStateInitializedAsync();

        _context.Logger.LogInformation(
            "Archiving chat session {SessionId}",
            sessionId.Value);

        // The session is loaded through SessionGrainDbService inside a unit of work.
        var session = await _context.RunInUoWAsync<SessionGrainDbService, Session>(async s =>
        {
            return await s.SessionGrainGetAsync(sessionId);
        });

        // 验证会话类型必须是 Chat
        if (session.Type != SessionType.Chat)
        {
            _context.Logger.LogWarning(
                "Cannot archive session {SessionId}: session type is {SessionType}, expected Chat",
                sessionId.Value,
                session.Type);
            // Non-chat sessions are rejected with a BusinessException that carries the session id,
            // the actual type and the expected type.
            throw new BusinessException("PCode.Session.InvalidType",
                "Only Chat sessions can be archived using this method")
                .WithData("SessionId", sessionId.Value)
                .WithData("SessionType", session.Type.ToString())
                .WithData("ExpectedType", SessionType.Chat.ToString());
        }

        // 如果已经是归档状态，直接返回
        if (session.Status == SessionStatus.Archived)
        {
            // Archiving is idempotent: an already archived session gets no interrupt, status
            // write, history or broadcast.
            _context.Logger.LogInformation(
                "Chat session {SessionId} is already archived; nothing to do",
                sessionId.Value);
            return;
        }

        // 中断任何等待中的异步回复，避免 WaitingForReply 停留或触发 Response Vanished
        await _context.InterruptWaitingForReplyAsync(WaitingForReplyInterruptReason.Archive);

        // The status is captured before the update, for the log line below.
        var previousStatus = session.Status;

        await _context.RunInUoWAsync<SessionGrainDbService>(async s =>
        {
            await s.SetSessionStatusAsync(sessionId, x => x.SetStatus(SessionStatus.Archived));
        });

        _context.Logger.LogInformation(
            "Chat session {SessionId} archived successfully, status changed from {PreviousStatus} to {NewStatus}",
            sessionId.Value,
            previousStatus,
            SessionStatus.Archived);

        // History is best-effort: a failure is only logged as a warning and does not undo the
        // archive. The timeline event and the counter mutation share a key built from
        // "session-archived:" plus the session id.
        try
        {
            var grainFactory = _context.Services.GetRequiredService<IGrainFactory>();
            await grainFactory.GetHistoricalTimelineGrain().RecordAsync(
                SystemHistoryFactory.CreateTimelineEvent(
                    "session",
                    session.Id.Value,
                    "session.archived",
                    "session-archived:" + session.Id.Value,
                    new
                    {
                        Code = session.Code.Value,
                        session.Title,
                        Type = session.Type.ToString(),
                        Status = SessionStatus.Archived.ToString(),
                        session.WorkingDirectory
                    },
                    DateTime.UtcNow,
                    session.ProjectId.Value.ToString("D"),
                    session.Id.Value,
                    "chat-session",
                    null,
                    null,
                    null));
            await grainFactory.GetGlobalCounterGrain().IncrementAsync(
                SystemHistoryFactory.CreateCounterMutation(
                    "sessionArchivedCount",
                    1L,
                    "session-archived:" + session.Id.Value,
                    DateTime.UtcNow));
        }
        catch (Exception ex)
        {
            _context.Logger.LogWarning(
                ex,
                "Failed to emit chat session archive history for session {SessionId}",
                sessionId.Value);
        }

        // Scheduled messages are discarded and the update is broadcast even if history emission
        // failed.
        await _context.DiscardScheduledMessagesAsync();
        await _context.BroadcastSessionUpdatedAsync(sessionId);
    }

    /// <summary>
    /// 获取 Chat 会话 Hero 信息。
    /// </summary>
    public async Task<ChatHeroSummaryDto?> GetChatHeroAsync()
    {
        await _context.EnsureStateInitializedAsync();
        // Canonical executor state is persisted if needed before the hero is read from state.
        await _context.PersistCanonicalExecutorStateIfNeededAsync();
        return _context.State.ChatHero;
    }

    /// <summary>
    /// 设置 Chat 会话 Hero 信息。
    /// </summary>
    public async Task SetChatHeroAsync(ChatHeroSummaryDto? chatHero)
    {
        await _context.EnsureStateInitializedAsync();
        // UpdateChatHero reports whether anything changed, and state is written only then; null is
        // passed through as given.
        if (_context.UpdateChatHero(chatHero))
        {
            await _context.WriteStateAsync();
        }
    }

    public async Task TryHydrateCalreroTaskChatHeroAsync(CalreroTaskInitialMessageCommand command)
    {
        // A blank hero id leaves the current chat hero as it is.
        if (string.IsNullOrWhiteSpace(command.HeroId))
        {
            return;
        }

        var resolvedHero = await _context.ResolveChatHeroForCreateAsync(command.HeroId);
        if (resolvedHero is null)
        {
            // An id that cannot be resolved is ignored silently and does not fail the dispatch.
            return;
        }

        if (_context.UpdateChatHero(resolvedHero.Summary))
        {
            await _context.WriteStateAsync();
        }
    }

    /// <summary>
    /// For example, HeroId " h1 " with no image refs gives {"heroId":"h1"}. Image refs alone give
    /// {"chatImageRefs":…} with the JSON untrimmed. If both are blank the result is null.
    /// </summary>
    public static Dictionary<string, string>? CreateCalreroTaskPendingMessageMetadata(CalreroTaskInitialMessageCommand command)
    {
        Dictionary<string, string>? metadata = null;

        if (!string.IsNullOrWhiteSpace(command.HeroId))
        {
            metadata = new Dictionary<string, string>
            {
                ["heroId"] = command.HeroId.Trim()
            };
        }

        if (!string.IsNullOrWhiteSpace(command.ImageRefsJson))
        {
            metadata ??= new Dictionary<string, string>();
            metadata["chatImageRefs"] = command.ImageRefsJson;
        }

        return metadata;
    }

    public Task HandlePendingMessageAsync(
        Session session,
        PendingMessage pendingMessage,
        PendingMessage? currentPendingMessage,
        CancellationToken token)
    {
        // The shared context runs the handling with this component's chat handler.
        return _context.HandlePendingMessageAsync(session, pendingMessage, currentPendingMessage, _handler, token);
    }

    public Task EnrichSessionResponseAsync(
        Session session,
        Project? project,
        SessionResponseDto responseDto)
    {
        // Chat adds nothing to the session response.
        return Task.CompletedTask;
    }
}
