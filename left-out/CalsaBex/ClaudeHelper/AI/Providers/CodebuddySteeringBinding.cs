using System.Collections.Concurrent;
using TallaTia.Libs.Providers.Codebuddy;
using CalsaBex.ClaudeHelper.AI.Models;

namespace CalsaBex.ClaudeHelper.AI.Providers;

/// <summary>
/// One attachment's hold on Codebuddy's steering surface: the
/// <see cref="CodebuddyRunSteering"/> handle, subscribed to the request's
/// <see cref="AIRunSteering"/> channel, and the outcome records it reports.
/// </summary>
internal sealed class CodebuddySteeringBinding : IDisposable
{
    /// <summary>
    /// Kept so Dispose can detach the same channel this binding attached to.
    /// </summary>
    private readonly AIRunSteering _channel;
    /// <summary>
    /// Held in a field so Dispose unsubscribes the exact delegate instance that was added.
    /// </summary>
    private readonly EventHandler<CodebuddySteerOutcomeEventArgs> _outcomeHandler;
    /// <summary>
    /// Outcomes may be raised on another thread than the one draining them, hence a concurrent
    /// queue.
    /// </summary>
    private readonly ConcurrentQueue<CodebuddySteerOutcomeEventArgs> _outcomes = new();

    private CodebuddySteeringBinding(AIRunSteering channel)
    {
        _channel = channel;
        // Each binding owns a fresh handle; it is never shared between attachments.
        Handle = new CodebuddyRunSteering();
        _outcomeHandler = (_, args) => _outcomes.Enqueue(args);
        Handle.OutcomeObserved += _outcomeHandler;
        // Attaching last means a steer routed here already finds the handle and outcome
        // subscription in place.
        channel.Attach(SteerAsync);
    }

    /// <summary>
    /// The steering handle the provider reports outcomes through.
    /// </summary>
    public CodebuddyRunSteering Handle { get; }

    /// <summary>Subscribes a fresh binding when the request carries a channel.</summary>
    public static CodebuddySteeringBinding? TryCreate(AIRunSteering? channel)
    {
        return channel is null ? null : new CodebuddySteeringBinding(channel);
    }

    /// <summary>
    /// Drains the outcomes the provider reported and maps them to wire chunks.
    /// </summary>
    public IReadOnlyList<AIStreamingChunk> TakeOutcomeChunks(string providerSessionId)
    {
        var chunks = new List<AIStreamingChunk>();
        // Drains everything queued so far; outcomes that arrive during the loop may land in this
        // batch or the next call, and none is returned twice.
        while (_outcomes.TryDequeue(out var args))
        {
            chunks.Add(new AIStreamingChunk
            {
                Content = string.Empty,
                Type = StreamingChunkType.SteerOutcome,
                IsComplete = false,
                SteerId = args.SteerId,
                SteerOutcome = args.Outcome == CodebuddySteerOutcome.Accepted
                    ? AISteerOutcome.Accepted
                    : AISteerOutcome.Rejected,
                ProviderSessionId = providerSessionId,
            });
        }

        return chunks;
    }

    public void Dispose()
    {
        // Detaching first stops new steers from reaching this handle before outcome reporting is
        // cut off.
        _channel.Detach();
        Handle.OutcomeObserved -= _outcomeHandler;
    }

    private async Task<AISteerResult> SteerAsync(string steerId, string text, CancellationToken cancellationToken)
    {
        var result = await Handle.SteerAsync(steerId, text, cancellationToken).ConfigureAwait(false);
        // As with outcomes, every result other than Accepted becomes Rejected.
        return result == CodebuddySteerResult.Accepted
            ? AISteerResult.Accepted
            : AISteerResult.Rejected;
    }
}
