/*
 * Declares the remote contract of a string-keyed grain that runs OMP commands as streams of
 * OmpResponse, plus calls that cancel a run, answer questions and steer it. The two streaming
 * methods share one parameter list and a two-hour response timeout. The three control methods are
 * marked AlwaysInterleave, so they can run while another request on the activation is in progress.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace CalsaBex.Orleans;

/// <summary>
/// Grain interface for executing OMP commands.
/// </summary>
[Alias("CalsaBex.Orleans.IOmpGrain")]
public interface IOmpGrain : IGrainWithStringKey
{
    [Alias("ExecuteCommandStreamAsync")]
    [ResponseTimeout("02:00:00")]
    IAsyncEnumerable<OmpResponse> ExecuteCommandStreamAsync(
        string command,
        string? heroId = null,
        string? executionMessageId = null,
        string? systemMessage = null,
        Dictionary<string, string>? requestSettings = null,
        CancellationToken token = default);

    [Alias("RunEditAsync")]
    [ResponseTimeout("02:00:00")]
    IAsyncEnumerable<OmpResponse> RunEditAsync(
        string command,
        string? heroId = null,
        string? executionMessageId = null,
        string? systemMessage = null,
        Dictionary<string, string>? requestSettings = null,
        CancellationToken token = default);

    /// <summary>
    /// Because the call is OneWay, the caller does not wait for the cancellation to complete.
    /// </summary>
    [Alias("CancelAsync")]
    [AlwaysInterleave]
    [OneWay]
    Task CancelAsync();

    [Alias("AnswerUserQuestionAsync")]
    [AlwaysInterleave]
    Task<UserQuestionDeliveryResult> AnswerUserQuestionAsync(
        string questionId,
        List<ExecutorUserQuestionAnswer> answers);

    [Alias("SteerAsync")]
    [AlwaysInterleave]
    Task<SteerDeliveryResult> SteerAsync(string steerId, string text, CancellationToken cancellationToken = default);
}
