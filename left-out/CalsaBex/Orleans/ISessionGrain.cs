/*
 * Defines the Orleans contract for a session grain addressed by a Guid key, covering reads of the
 * session and its stage executors, state changes, job pause and resume, question answers and
 * release of scheduled messages. Calls marked AlwaysInterleave may run on the same activation
 * while another call is awaiting, so their implementations must tolerate partially applied
 * changes; the other methods follow the grain's normal scheduling.
 */
using Orleans;
using Orleans.Concurrency;
using CalsaBex.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CalsaBex.Orleans
{
    /// <summary>
    /// 会话 Grain 接口
    /// </summary>
    public interface ISessionGrain : IGrainWithGuidKey
    {
        /// <summary>
        /// 获取会话响应 DTO（包含完整的消息历史，用于消息流）
        /// </summary>
        [AlwaysInterleave]
        Task<SessionResponseDto> GetSessionResponseAsync();
        /// <summary>
        /// Interleaved read of every stage executor's info, keyed by a string, so it can observe
        /// state mid-update.
        /// </summary>
        [AlwaysInterleave]
        Task<Dictionary<string, StageExecutorInfo>> GetAllStageExecutorsAsync();
        /// <summary>
        /// Applies the command and returns the resulting session DTO.
        /// </summary>
        Task<SessionResponseDto> UpdateSessionAsync(SessionUpdateCommand command);
        /// <summary>
        /// Reports through the tuple whether pausing took effect, with a reason; caller reason and
        /// identity may be null.
        /// </summary>
        Task<(bool Canceled, string Reason)> PauseCurrentJobAsync(string? reason, string? requestedBy);
        /// <summary>
        /// 恢复被暂停的任务。
        /// </summary>
        Task<(bool Resumed, string Reason)> ResumeCurrentJobAsync(string? reason, string? requestedBy);
        /// <summary>
        /// Returns no result, so callers needing the updated session must read it again.
        /// </summary>
        Task SetProposalNameAsync(string proposalName);

        /// <summary>
        /// 更新并返回会话的 CessionId。
        /// </summary>
        Task<CessionId> UpdateCessionIdAsync();

        /// <summary>
        /// 添加用户元数据，与现有元数据合并。
        /// </summary>
        [AlwaysInterleave]
        Task<SessionResponseDto> AddUserMetadataAsync(IReadOnlyDictionary<string, string>? metadata);

        /// <summary>
        /// 恢复卡在"优化描述中"状态的会话。
        /// </summary>
        /// <param name="currentStatus">调用方观察到的当前会话状态</param>
        Task RecoverManualDescriptionOptimizationAsync(SessionStatus currentStatus);

        /// <summary>
        /// 切换已停止会话的执行器 Agent 类型。
        /// </summary>
        Task<SessionResponseDto> SwitchStoppedSessionAgentAsync(string provider);

        /// <summary>
        /// 回复执行器阻塞问题。
        /// </summary>
        [AlwaysInterleave]
        Task<SessionQuestionAnswerResult> AnswerQuestionAsync(
            Guid itemId,
            string questionId,
            List<ExecutorUserQuestionAnswer> answers);

        /// <summary>
        /// 释放到期的延迟消息，返回下一个计划释放时间（如果有）。
        /// </summary>
        [AlwaysInterleave]
        Task<DateTime?> ReleaseDueScheduledMessagesAsync();
    }
}
