using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Orleans;
using Orleans.Concurrency;

namespace CalsaBex.Orleans
{
    /// <summary>
    /// Grain interface for Reasonix execution services.
    /// Handles Reasonix CLI invocations.
    /// </summary>
    [Alias("CalsaBex.Orleans.IReasonixGrain")]
    public interface IReasonixGrain : IGrainWithStringKey
    {
        /// <summary>
        /// Execute a command using the Reasonix CLI with streaming response.
        /// </summary>
        /// <param name="command">The command to execute.</param>
        /// <param name="heroId">Optional hero ID for context tracking.</param>
        /// <param name="executionMessageId">Execution message ID for subscription.</param>
        /// <param name="systemMessage">Optional system message.</param>
        /// <param name="requestSettings">Optional per-request context values resolved from execution messages.</param>
        /// <param name="token">Cancellation token.</param>
        /// <returns>Stream of Reasonix responses.</returns>
        [Alias("ExecuteCommandStreamAsync")]
        [ResponseTimeout("02:00:00")] // 2 hours
        IAsyncEnumerable<ReasonixResponse> ExecuteCommandStreamAsync(
            string command,
            string? heroId = null,
            string? executionMessageId = null,
            string? systemMessage = null,
            Dictionary<string, string>? requestSettings = null,
            CancellationToken token = default);

        /// <summary>
        /// Execute a file edit-focused task using the Reasonix CLI with streaming response.
        /// </summary>
        [Alias("RunEditAsync")]
        [ResponseTimeout("02:00:00")]
        IAsyncEnumerable<ReasonixResponse> RunEditAsync(
            string command,
            string? heroId = null,
            string? executionMessageId = null,
            string? systemMessage = null,
            Dictionary<string, string>? requestSettings = null,
            CancellationToken token = default);

        /// <summary>
        /// Cancel current operations.
        /// </summary>
        [Alias("CancelAsync")]
        [OneWay]
        [AlwaysInterleave]
        Task CancelAsync();

        /// <summary>
        /// Deliver a user-provided answer for a running Reasonix interactive question.
        /// </summary>
        [Alias("AnswerUserQuestionAsync")]
        [AlwaysInterleave]
        Task<UserQuestionDeliveryResult> AnswerUserQuestionAsync(
            string questionId,
            List<ExecutorUserQuestionAnswer> answers);
    }
}
