/*
 * Wraps one coordinator retry event into a metadata streaming chunk. The chunk's content is the
 * caller-built summary, and its RetryStatus copies the attempt, limit, delay, reason and
 * diagnostic. IsComplete stays false, so a consumer can show retry progress without the stream
 * ending.
 */
using CalsaBex.ClaudeHelper.AI.Models;

namespace CalsaBex.ClaudeHelper.AI.Providers;

internal static class ProviderErrorAutoRetryStatusChunkFactory
{
    public static AIStreamingChunk CreateChunk<TMessage>(
        AIRetryState state,
        ProviderErrorAutoRetryCoordinator.ProviderErrorAutoRetryEvent<TMessage> retryEvent,
        string providerSessionId,
        Func<AIRetryState, ProviderErrorAutoRetryCoordinator.ProviderErrorAutoRetryEvent<TMessage>, string> buildSummary)
    {
        ArgumentNullException.ThrowIfNull(buildSummary);

        var retryStatus = new AIRetryStatus
        {
            State = state,
            Attempt = state == AIRetryState.Recovered ? 0 : retryEvent.Attempt,
            MaxAttempts = retryEvent.MaxAttempts,
            DelayMilliseconds = retryEvent.Delay is null
                ? null
                : (int)Math.Max(0d, retryEvent.Delay.Value.TotalMilliseconds),
            Summary = buildSummary(state, retryEvent),
            Reason = retryEvent.Evaluation.RetryReason,
            Diagnostic = retryEvent.Evaluation.RetryDiagnostic
        };

        return new AIStreamingChunk
        {
            Content = retryStatus.Summary,
            Type = StreamingChunkType.Metadata,
            IsComplete = false,
            RetryStatus = retryStatus,
            ProviderSessionId = providerSessionId
        };
    }
}
