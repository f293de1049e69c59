using System.Collections.Concurrent;
using TallaTia.Libs.Providers.Copilot;
using CalsaBex.ClaudeHelper.AI.Models;

namespace CalsaBex.ClaudeHelper.AI.Providers;

/// <summary>
/// Couples one provider-neutral steering channel to one Copilot handler for the lifetime of a single
/// run. Disposing the binding detaches the channel and restores the legacy "not attached" answer, so a
/// steer that arrives once the run has finished is rejected instead of silently lost.
/// </summary>
internal sealed class CopilotSteeringBinding : IDisposable
{
    private readonly AIRunSteering _channel;
    private readonly EventHandler<CopilotSteerOutcomeEventArgs> _outcomeHandler;
    /// <summary>
    /// A concurrent queue because outcomes are enqueued from the steering path while
    /// TakeOutcomeChunks drains them from the progress path.
    /// </summary>
    private readonly ConcurrentQueue<CopilotSteerOutcomeEventArgs> _outcomes = new();

    private CopilotSteeringBinding(AIRunSteering channel)
    {
        _channel = channel;
        Handle = new CopilotRunSteering();
        // Kept in a field so Dispose can unsubscribe the same delegate instance; a fresh lambda
        // would not match and would stay attached.
        _outcomeHandler = (_, args) => _outcomes.Enqueue(args);
        Handle.OutcomeObserved += _outcomeHandler;
        // Attach comes last so a steer can only reach SteerAsync once Handle and the outcome
        // subscription exist.
        channel.Attach(SteerAsync);
    }

    /// <summary>
    /// The handler the Copilot adapter must be given for this run.
    /// </summary>
    public CopilotRunSteering Handle { get; }

    /// <summary>
    /// Returns <c>null</c> when the caller did not ask for steering, which keeps a non-steerable run on
    /// the exact path it always used, with no channel installed and no outcomes emitted.
    /// </summary>
    public static CopilotSteeringBinding? TryCreate(AIRunSteering? channel)
    {
        return channel is null ? null : new CopilotSteeringBinding(channel);
    }

    /// <summary>
    /// Outcomes are reported synchronously from <see cref="CopilotRunSteering.SteerAsync"/>, which
    /// always runs on the dispatch path, so they are translated into streaming chunks at the next
    /// synchronous progress report rather than the moment the model's handler returns.
    /// </summary>
    public IReadOnlyList<AIStreamingChunk> TakeOutcomeChunks(string? providerSessionId)
    {
        var chunks = new List<AIStreamingChunk>();
        // Drains everything queued so far; outcomes that arrive during the drain are either picked
        // up now or at the next call, never delivered twice.
        while (_outcomes.TryDequeue(out var outcome))
        {
            chunks.Add(new AIStreamingChunk
            {
                Content = string.Empty,
                Type = StreamingChunkType.SteerOutcome,
                IsComplete = false,
                SteerId = outcome.SteerId,
                SteerOutcome = outcome.Outcome == CopilotSteerOutcome.Accepted
                    ? AISteerOutcome.Accepted
                    : AISteerOutcome.Rejected,
                ProviderSessionId = providerSessionId,
            });
        }

        return chunks;
    }

    public void Dispose()
    {
        // Detach first so no new steer reaches the handler while its outcome subscription is being
        // removed.
        _channel.Detach();
        Handle.OutcomeObserved -= _outcomeHandler;
    }

    private async Task<AISteerResult> SteerAsync(string steerId, string text, CancellationToken cancellationToken)
    {
        var result = await Handle.SteerAsync(steerId, text, cancellationToken).ConfigureAwait(false);
        // Any Copilot result other than Accepted maps to Rejected, so the caller only sees the two
        // neutral results.
        return result == CopilotSteerResult.Accepted ? AISteerResult.Accepted : AISteerResult.Rejected;
    }
}
