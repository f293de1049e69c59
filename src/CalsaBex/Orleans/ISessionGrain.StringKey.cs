using CalsaBex.Application.Contracts.Dto;
using CalsaBex.DomainServices;
using CalsaBex.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Orleans;
using Orleans.Concurrency;
using ChatHeroSummaryDto = CalsaBex.Models.ChatHeroSummaryDto;

namespace CalsaBex.Orleans;

/// <summary>
/// Session Grain 接口 - 作为会话级别的注意力中心
/// </summary>
/// <remarks>
/// 真相落点：会话唯一真相源 - docs/developer/proposals/proposal-centralized-operations.md
/// - Session 初始化：InitializeAsync 方法负责会话初始化和状态加载
/// - 会话状态：GetSessionResponseAsync 返回virtual和actual状态
/// - AI 执行：通过 IClaudeGrain 和 QueueStatus 管理队列 - docs/architecture/claude-grain-architecture.md
/// - 消息收集：通过 ClaudeAnnotationStruct 收集响应元数据
/// - Hero 语音服务：使用 Application Contract 层 IHeroSpeechAppService
///
/// 核心职责：
/// - 会话生命周期管理（初始化、状态管理、完成、删除）
/// - AI 执行协调和队列管理
/// - Proposal 编辑协调和结果处理
/// - 通知管理（所有与会话相关的重要信息）
///
/// 功能流程体：Proposal 编辑流程 - openspec/specs/proposal-editing-workflows/spec.md
/// - 初始化时调用 GenerateProposalAsync 开始编辑已有 Draft
/// - 编辑完成后调用 ExecuteProposalAsync 执行编辑结果
///
/// 详见：openspec/specs/session-lifecycle/spec.md - docs/developer/proposals/proposal-centralized-operations.md
/// </remarks>
[Alias("CalsaBex.Orleans.ISessionGrain")]
public interface ISessionGrain : IGrainWithStringKey, IResettableGrain
{
    // *。初始化，会话等 Grain 是宽交付的存在，需要优先调用 Initialize
    [Alias("InitializeAsync")]
    Task InitializeAsync();

    /// <summary>
    /// 获取会话响应（包含状态、通知和队列信息）。
    /// AlwaysInterleave：允许与长时间运行的 ExecuteProposalAsync 等并发调用，
    /// 返回值是对属性（GetSessionDto()）的读操作，无 Grain State 竞争。
    /// CAS 条件更新在 Grain 方法内的 TransitionTo 中已通过 lock 保证。
    /// </summary>
    [Alias("GetSessionResponseAsync")]
    [AlwaysInterleave]
    Task<SessionResponseDto> GetSessionResponseAsync();

    /// <summary>
    /// 获取当前 Proposal 绑定的命名矫正轻量快照。
    /// AlwaysInterleave：允许后台命名矫正轮询与长时间运行的会话操作并发读取，
    /// 仅返回会话进程内的快照读模型，不触发 Orleans 持久化读取。
    /// </summary>
    [Alias("GetProposalNameCorrectionSnapshotAsync")]
    [AlwaysInterleave]
    Task<CalsaBex.DomainServices.ProposalNameCorrectionSessionSnapshot> GetProposalNameCorrectionSnapshotAsync();

    /// <summary>
    /// 获取当前 session 级 Agent work 持久化快照。
    /// AlwaysInterleave：允许后台 work-detail 端点在长时间运行的 AI 执行期间并发读取，
    /// 返回值是对 _persistentData 属性的只读访问，无 Grain State 竞争。
    /// </summary>
    [Alias("GetAgentWorkSnapshotAsync")]
    [AlwaysInterleave]
    Task<SessionAgentWorkUpdatedDto> GetAgentWorkSnapshotAsync();

    /// <summary>
    /// 获取会话通知列表 - 包括opencode事件、bootstrap事件等所有通知
    /// AlwaysInterleave：允许与长时间运行的会话执行并发读取通知，
    /// 避免连续轮询通知端点时等待执行流中的上一跳。
    /// </summary>
    [Alias("GetNotificationsAsync")]
    [AlwaysInterleave]
    Task<List<SessionNotificationDto>> GetNotificationsAsync();

    /// <summary>
    /// 会话重命名
    /// </summary>
    [Alias("UpdateSessionAsync")]
    Task<SessionResponseDto> UpdateSessionAsync(SessionUpdateCommand command);

    /// <summary>
    /// 合并用户自定义 metadata。此方法会按更新前快照与更新后快照之间的 diff 广播变化事件，
    /// 并始终返回更新后的真实存储快照，供调用方缓存与校验使用。
    /// </summary>
    [Alias("AddUserMetadataAsync")]
    [AlwaysInterleave]
    Task<SessionResponseDto> AddUserMetadataAsync(IReadOnlyDictionary<string, string> entries);

    /// <summary>
    /// 设置/更新 Proposal 名称（更新 Session 和 Proposal 的 ProposalName）
    /// </summary>
    [Alias("SetProposalNameAsync")]
    Task SetProposalNameAsync(string proposalName);

    /// <summary>
    /// 会话完成处理.最终运行在 Completed 状态
    /// </summary>
    /// <returns></returns>
    [Alias("CompleteAsync")]
    Task<SessionResponseDto> CompleteAsync();

    /// <summary>
    /// 仅当会话处于 Stopped 时，将其持久化 Hero 切换为目标值。
    /// 其他状态返回错误，不修改状态且不触发通知广播。
    /// </summary>
    [Alias("SwitchStoppedSessionAgentAsync")]
    Task<SessionResponseDto> SwitchStoppedSessionAgentAsync(string heroId);

    /// <summary>
    /// 删除会话
    /// </summary>
    [Alias("DeleteAsync")]
    Task DeleteAsync();

    /// <summary>
    /// 判断会话提案是否已经优化过
    /// </summary>
    /// <returns>会话是否已经优化过</returns>
    [Alias("IsProposalOptimizedAsync")]
    [AlwaysInterleave]
    Task<bool> IsProposalOptimizedAsync();

    /// <summary>
    /// 开始手动描述优化：将 Session 状态原子切换到 Executing，使执行期间错误发送不会被静默吞掉。
    /// 仅允许 Idle / Completed / Stopped / Failed 进入；调用方需要在优化完成后用返回的 previousStatus 调用
    /// <see cref="CompleteManualDescriptionOptimizationAsync"/> 恢复状态。
    /// </summary>
    [Alias("StartManualDescriptionOptimizationAsync")]
    Task<SessionStatus> StartManualDescriptionOptimizationAsync();

    /// <summary>
    /// 完成手动描述优化：写入优化后的描述并恢复 Session 状态。
    /// </summary>
    [Alias("CompleteManualDescriptionOptimizationAsync")]
    Task<SessionResponseDto> CompleteManualDescriptionOptimizationAsync(string optimizedDescription, SessionStatus previousStatus);

    /// <summary>
    /// 优化失败后的回滚：仅当状态仍为 Executing 时恢复到 previousStatus；
    /// 若前端处于繁忙时间窗口内，调度延迟发送。
    /// </summary>
    [Alias("RecoverManualDescriptionOptimizationAsync")]
    Task RecoverManualDescriptionOptimizationAsync(SessionStatus previousStatus);

    /// <summary>
    /// 初始化 Proposal 会话。
    /// 纯引导入口：通知立即广播，并按调用方提供的优化能力重新调度与各会话自身最近活动度相关的首条播报。
    /// </summary>
    /// <param name="command">Proposal 会话初始化命令（标题、描述、Projects 等）</param>
    /// <returns>初始化是否成功</returns>
    [Alias("InitializeProposalSessionAsync")]
    [ResponseTimeout("02:00:00")]
    Task<bool> InitializeProposalSessionAsync(ProposalSessionInitializationCommand command);

    /// <summary>
    /// Calrero 激活 URL 创建的 Proposal 会话：发送内置第一条用户 prompt，并触发创意包装。
    /// </summary>
    [Alias("SendCalreroTaskInitialMessageAsync")]
    [OneWay]
    Task SendCalreroTaskInitialMessageAsync(CalreroTaskInitialMessageCommand command);

    /// <summary>
    /// Chat 模式的纯文本快捷发送。
    /// client lastEtag -> outgoing append -> ExecuteChatAsync。
    /// 契约：Submit ACK does not depend on current headBusy; short slot-conflict
    /// retry requires persisted client lastEtag plus operation/revision/optimistic
    /// payload fingerprint.
    /// Submit 时间窗口内不承诺等待 headBusy 删除 - 调用方需收到 Unavailable(500) 后携带 304-retry 元数据整体重发。
    /// </summary>
    [Alias("SendChatMessageAsync")]
    [AlwaysInterleave]
    Task SendChatMessageAsync(string content, MessageMode mode, Dictionary<string, string> metadata = null);

    /// <summary>
    /// Chat 模式交互 API 快捷发送（富内容）。
    /// 行为与 SendChatMessageAsync 一致，但支持 imageUrls 和 fileInfos 等交互元数据。
    /// 契约：Submit ACK does not depend on current headBusy; short slot-conflict
    /// retry requires persisted client lastEtag plus operation/revision/optimistic
    /// payload fingerprint.
    /// </summary>
    [Alias("SendInteractiveChatMessageAsync")]
    [AlwaysInterleave]
    Task SendInteractiveChatMessageAsync(string content, MessageMode mode, Dictionary<string, string> metadata = null);

    /// <summary>
    /// Answers a single pending question, addressed by messageId plus questionId. AlwaysInterleave
    /// lets it run while a long execution on this session is still awaiting, which it must do
    /// because the execution can be blocked waiting for this answer. The outcome comes back in the
    /// result object, so callers must check it instead of relying on an exception. The answers list
    /// is passed as given, and an empty list is not rejected at this contract level.
    /// </summary>
    [Alias("AnswerQuestionAsync")]
    [AlwaysInterleave]
    Task<SessionQuestionAnswerResult> AnswerQuestionAsync(
        Guid messageId,
        string questionId,
        List<ExecutorUserQuestionAnswer> answers);

    /// <summary>
    /// Batch form of AnswerQuestionAsync: each item carries its own target, and one call returns
    /// one aggregate result. It is also interleaved, so it can run at the same time as
    /// AnswerQuestionAsync calls on the same session. Callers must not assume items are applied in
    /// any particular order relative to those calls.
    /// </summary>
    [Alias("AnswerQuestionsAsync")]
    [AlwaysInterleave]
    Task<SessionQuestionsAnswerResult> AnswerQuestionsAsync(List<SessionQuestionAnswerItem> items);

    /// <summary>
    /// 主要功能流程：生成 Proposal 快捷方式
    /// 执行顺序：生成 Proposal，每个文档修改完成后保存，最后触发 ProposalGenerated
    /// 这个过程中 sessionstate 应该以 proposalgenerated 类型通知前端在适当的地方触发前端的相关通知，但是并不改变当前的状态类型
    /// 这是一个异步的过程，会在方法返回后并行执行文档生成和保存，然后触发通知
    /// </summary>
    [Alias("GenerateProposalAsync")]
    [OneWay]
    Task GenerateProposalAsync(SessionId sessionId, GenerateProposalOperationOptions options = null);

    /// <summary>
    /// 根据会话状态决定是否执行提案执行流程（AI执行优先，降级到Shell）
    /// 执行顺序：读取 Proposal 相关文档，执行 AI Agent，完成后批量更新
    /// 这个过程中 sessionstate 应该以 proposalexecuted 类型通知前端在适当的地方触发前端的相关通知，但是并不改变当前的状态类型
    /// 这是一个异步的过程，会在方法返回后并行执行文档处理和执行，然后触发通知
    /// </summary>
    [Alias("ExecuteProposalAsync")]
    [OneWay]
    Task ExecuteProposalAsync(SessionId sessionId, ExecuteProposalOperationOptions options = null);

    /// <summary>
    /// 一段批注请求，Session 不参与 Document 处理，直接转交给 QueueGrain 处理
    /// </summary>
    /// <returns>异步操作完成</returns>
    [Alias("ProcessAnnotationsAsync")]
    [OneWay]
    [AlwaysInterleave]
    Task ProcessAnnotationsAsync(AnnotationSubmissionDto annotations);

    /// <summary>
    /// 指定会话归档：遍历所有 projects 执行 git add . 和 git commit
    /// </summary>
    [Alias("ArchiveProposalAsync")]
    [OneWay]
    Task ArchiveProposalAsync(SessionId sessionId, ArchiveProposalOperationOptions options = null);

    /// <summary>
    /// 指定会话归档：将chat历史记录写入到日常問心文件夾中
    /// </summary>
    [Alias("ArchiveChatAsync")]
    [OneWay]
    Task ArchiveChatAsync(SessionId sessionId);

    /// <summary>
    /// Pending userquestion 期间更新 session 的 cession_id
    /// </summary>
    [Alias("UpdateCessionIdAsync")]
    Task<CessionId> UpdateCessionIdAsync();

    /// <summary>
    /// 取消当前执行 不受单现场约束
    /// 旨在中断主流程，片段总是返回成功
    /// 对面进程可能无法收到。或者无状态变更，事后批注统一记录在devlog中
    /// </summary>
    /// <returns>返回取消操作的结果，包含是否取消了执行</returns>
    [Alias("CancelSessionAsync")]
    [AlwaysInterleave]
    Task<SessionCancelResult> CancelSessionAsync();

    /// <summary>
    /// 获取队列状态信息
    /// 用于诊断并优化队列状态查询性能
    /// 不受单线程约束，可并发调用
    /// </summary>
    [Alias("GetQueueStatusAsync")]
    [AlwaysInterleave]
    Task<QueueStatusInfo> GetQueueStatusAsync();

    /// <summary>
    /// 获取待处理消息数量
    /// 用于 ProcessingMonitorService 的诊断日志
    /// 不受单线程约束，可并发调用
    /// </summary>
    [Alias("GetPendingMessageCountAsync")]
    [AlwaysInterleave]
    Task<int> GetPendingMessageCountAsync();

    /// <summary>
    /// 获取会话处理状态
    /// 用于 ProcessingMonitorService 的诊断日志
    /// 不受单线程约束，可并发调用
    /// </summary>
    [Alias("GetProcessingStatusAsync")]
    [AlwaysInterleave]
    Task<bool> GetProcessingStatusAsync();

    /// <summary>
    /// 获取当前处理开始时间
    /// 用于 ProcessingMonitorService 强制恢复时记录诊断信息
    /// 不受单线程约束，可并发调用
    /// </summary>
    [Alias("GetProcessingStartedAtAsync")]
    [AlwaysInterleave]
    Task<DateTime?> GetProcessingStartedAtAsync();

    /// <summary>
    /// 取消一条尚未 head 的 pending 消息
    /// </summary>
    /// <param name="queueIndex">队列列表中的原位置</param>
    /// <returns>是否成功从调度队列中移除</returns>
    [Alias("CancelPendingMessageAsync")]
    [AlwaysInterleave]
    Task<bool> CancelPendingMessageAsync(int queueIndex);

    /// <summary>
    /// 调度一条消息级定时消息（仅 Chat 模式）。
    /// 通过 timer_* 系列指令触发：SessionGrain 持久化 ScheduledMessage + 通知全局调度器 Grain，
    /// 到期时由有 gate 释放（enqueue 为 Pending）并触发执行。
    /// 不受单线程执行约束立即返回。
    /// </summary>
    [Alias("ScheduleChatMessageAsync")]
    [AlwaysInterleave]
    Task<ScheduledMessageSummary> ScheduleChatMessageAsync(ScheduleChatMessageCommand command);

    /// <summary>取消仍在 Scheduled 状态的消息级定时消息（不影响 Pending/Consumed）。</summary>
    [Alias("CancelScheduledMessageAsync")]
    [AlwaysInterleave]
    Task<bool> CancelScheduledMessageAsync(Guid scheduledMessageId);

    /// <summary>
    /// 释放所有到期的 Chat 消息级定时消息（仅有 gate 时）。
    /// 供全局调度器 Grain 在 Tick 时调用，也可在会话激活时兜底调用。
    /// 返回释放完毕后仍存在的最早到期时间（若无请返回 null）。
    /// </summary>
    [Alias("ReleaseDueScheduledMessagesAsync")]
    [AlwaysInterleave]
    Task<DateTime?> ReleaseDueScheduledMessagesAsync();

    /// <summary>获取当前会话的消息级定时消息聚合（倒计时 DTO 来源）。</summary>
    [Alias("GetScheduledSummaryAsync")]
    [AlwaysInterleave]
    Task<ScheduledMessagesSummary> GetScheduledSummaryAsync();

    /// <summary>
    /// Claude 正在执行时，把新消息送进执行器中途通道。
    /// 成功时返回送达状态；Claude 已结束或控制请求失败时返回送达失败状态，调用方回退到原始队列。
    /// </summary>
    [Alias("SteerRunAsync")]
    [AlwaysInterleave]
    Task<SessionSteerResult> SteerRunAsync(string content, string steerId);

    /// <summary>
    /// 将某条 "executing" 的队列消息改为走单方通道进行执行。
    /// SessionGrain 按 executionMessageId 找到对应的执行中消息，
    /// 调用 executing hero 的 SteerAsync 把它的文本送进去，
    /// 成功后把该条队列消息标记为 Steered（前端不再把它当成独立排队项显示）。
    /// 失败时回退到默认 steer 通道，成功但未知时由事件流记录结果。
    /// </summary>
    [Alias("SteerQueuedMessageAsync")]
    [AlwaysInterleave]
    Task<SessionSteerOutcome> SteerQueuedMessageAsync(int queueIndex, string executionMessageId);

    /// <summary>获取所有 Proposal 阶段 Executor 快照。</summary>
    [Alias("GetAllStageExecutorsAsync")]
    [AlwaysInterleave]
    Task<Dictionary<string, StageExecutorInfo>> GetAllStageExecutorsAsync();

    /// <summary>获取 UX 层 Proposal 阶段执行器选项快照。</summary>
    [Alias("GetAllStageHeroSelectionsAsync")]
    [AlwaysInterleave]
    Task<Dictionary<string, CalsaBex.Models.StageHeroSelectionDto>> GetAllStageHeroSelectionsAsync();

    /// <summary>按 stage 维度解析 Proposal 真实执行器是否等于当前 configured provider。</summary>
    [Alias("ResolveProposalStageSelectionAsync")]
    [AlwaysInterleave]
    Task<CalsaBex.Models.StageHeroSelectionDto> ResolveProposalStageSelectionAsync(ProposalStageExecutorKey stageKey, string requestedHeroId = null);

    /// <summary>获取当前会话绑定的chat模式HERO 标识。</summary>
    [Alias("GetChatHeroAsync")]
    [AlwaysInterleave]
    Task<ChatHeroSummaryDto> GetChatHeroAsync();

    /// <summary>设置当前会话绑定的chat模式HERO 标识（持久化到数据库）。</summary>
    [Alias("SetChatHeroAsync")]
    Task SetChatHeroAsync(ChatHeroSummaryDto chatHero);
}
