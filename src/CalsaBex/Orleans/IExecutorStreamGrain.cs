/*
 * Contract for a grain that runs an executor and streams the results back as
 * ExecutorStreamEnvelope items. There are two streaming entry points with the same optional
 * parameters, plus CancelAsync. AnswerUserQuestionAsync and SteerAsync have default bodies that
 * return NotSupported, so an implementation supports answering questions or steering a running
 * execution only if it overrides them.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace CalsaBex.Orleans;

public interface IExecutorStreamGrain
{
    IAsyncEnumerable<ExecutorStreamEnvelope> ExecuteStreamAsync(
        string message,
        string? heroId = null,
        CancellationToken token = default,
        string? executionMessageId = null,
        string? systemMessage = null,
        Dictionary<string, string>? requestSettings = null);

    IAsyncEnumerable<ExecutorStreamEnvelope> RunEditAsync(
        string message,
        string? heroId = null,
        CancellationToken token = default,
        string? executionMessageId = null,
        string? systemMessage = null,
        Dictionary<string, string>? requestSettings = null);

    /// <summary>
    /// No execution id is passed, so the implementation decides which running work is stopped.
    /// </summary>
    Task CancelAsync();

    /// <summary>
    /// 回答当前 in-flight execution 正在等待的 user_question。
    /// 默认不支持，旧实现无需改动也能编译通过。
    /// </summary>
    public Task<UserQuestionDeliveryResult> AnswerUserQuestionAsync(
        string questionId,
        List<ExecutorUserQuestionAnswer> answers,
        CancellationToken cancellationToken = default)
        => Task.FromResult(UserQuestionDeliveryResult.NotSupported);

    /// <summary>
    /// 将用户追加的 steer 发送到当前 in-flight execution。
    /// 默认不支持，旧实现无需改动也能编译通过。
    /// </summary>
    public Task<SteerDeliveryResult> SteerAsync(string steerId, string text, CancellationToken cancellationToken = default)
        => Task.FromResult(SteerDeliveryResult.NotSupported);
}
