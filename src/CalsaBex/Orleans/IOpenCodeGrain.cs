using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace CalsaBex.Orleans;

/// <summary>
/// Grain interface for executing OpenCode commands.
/// Uses GrainId = executionMessageId for 1:1 mapping without extra state.
/// </summary>
[Alias("CalsaBex.Orleans.IOpenCodeGrain")]
public interface IOpenCodeGrain : IGrainWithStringKey
{
    /// <summary>
    /// Executes a command via OpenCode and streams normalized responses.
    /// </summary>
    [Alias("ExecuteCommandStreamAsync")]
    [ResponseTimeout("02:00:00")] // 2 hours
    IAsyncEnumerable<OpenCodeResponse> ExecuteCommandStreamAsync(
        string command,
        string? heroId = null,
        string? executionMessageId = null,
        string? systemMessage = null,
        Dictionary<string, string>? requestSettings = null,
        CancellationToken token = default);

    /// <summary>
    /// Starts an edit-capable OpenCode execution while preserving the legacy stream contract.
    /// </summary>
    [Alias("RunEditAsync")]
    [ResponseTimeout("02:00:00")] // 2 hours
    IAsyncEnumerable<OpenCodeResponse> RunEditAsync(
        string command,
        string? heroId = null,
        string? executionMessageId = null,
        string? systemMessage = null,
        Dictionary<string, string>? requestSettings = null,
        CancellationToken token = default);

    /// <summary>
    /// Cancels the current running execution.
    /// </summary>
    [Alias("CancelAsync")]
    [AlwaysInterleave]
    [OneWay]
    Task CancelAsync();

    /// <summary>
    /// Answers a native ACP user question request.
    /// </summary>
    [Alias("AnswerUserQuestionAsync")]
    [AlwaysInterleave]
    Task<UserQuestionDeliveryResult> AnswerUserQuestionAsync(
        string questionId,
        List<ExecutorUserQuestionAnswer> answers);

    /// <summary>
    /// Sends a queued steer request by continuing the same OpenCode session.
    /// </summary>
    [Alias("SteerAsync")]
    [AlwaysInterleave]
    Task<SteerDeliveryResult> SteerAsync(string steerId, string text, CancellationToken cancellationToken = default);
}
