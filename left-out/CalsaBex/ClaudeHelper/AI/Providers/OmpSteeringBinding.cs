using TallaTia.Libs.Providers.Omp;

namespace CalsaBex.ClaudeHelper.AI.Providers;

/// <summary>
/// Bridges one turn's steering channel on the provider layer to the OMP-typed steering handle
/// exposed by TallaTia.Libs.Providers while the turn's invocation is in flight. Disposing the
/// binding detaches the channel and stops observing the handle's outcomes.
/// </summary>
internal sealed class OmpSteeringBinding : IDisposable
{
    private readonly CalsaBex.ClaudeHelper.AI.Models.AIRunSteering _channel;
    private readonly System.Collections.Concurrent.ConcurrentQueue<OmpSteerOutcomeEventArgs> _outcomes = new();
    private readonly EventHandler<OmpSteerOutcomeEventArgs> _outcomeHandler;

    private OmpSteeringBinding(CalsaBex.ClaudeHelper.AI.Models.AIRunSteering channel)
    {
        _channel = channel;
        Handle = new OmpRunSteering();
        // Outcomes may be raised on another thread than the one draining them, so they are
        // buffered in a concurrent queue until TakeOutcomeChunks.
        _outcomeHandler = (_, args) => _outcomes.Enqueue(args);
        Handle.OutcomeObserved += _outcomeHandler;
        // Attaching last ensures the handle and outcome subscription exist before any steer can
        // arrive through the channel.
        channel.Attach(SteerAsync);
    }

    /// <summary>The OMP-typed steering command handle passed to the invocation options by the model executor.</summary>
    public OmpRunSteering Handle { get; }

    /// <summary>
    /// Binds the turn's steering channel, or returns null when the host wired none, so every caller
    /// degrades to the path without steering.
    /// </summary>
    public static OmpSteeringBinding? TryCreate(CalsaBex.ClaudeHelper.AI.Models.AIRunSteering? channel)
    {
        return channel is null ? null : new OmpSteeringBinding(channel);
    }

    /// <summary>
    /// Drains the outcome observations captured since the last drain as steer-outcome chunks, ready
    /// to be yielded from the executor's output stream. Returns an empty list when nothing
    /// happened; every returned chunk carries the supplied provider session id.
    /// </summary>
    public IReadOnlyList<CalsaBex.ClaudeHelper.AI.Models.AIStreamingChunk> TakeOutcomeChunks(string? providerSessionId)
    {
        var chunks = new List<CalsaBex.ClaudeHelper.AI.Models.AIStreamingChunk>();
        // Each dequeued outcome is removed, so a second call returns only outcomes observed
        // afterwards.
        while (_outcomes.TryDequeue(out var args))
        {
            chunks.Add(new CalsaBex.ClaudeHelper.AI.Models.AIStreamingChunk
            {
                Content = string.Empty,
                Type = CalsaBex.ClaudeHelper.AI.Models.StreamingChunkType.SteerOutcome,
                IsComplete = false,
                SteerId = args.SteerId,
                SteerOutcome = args.Outcome == OmpSteerOutcome.NotAttempted
                    ? CalsaBex.ClaudeHelper.AI.Models.AISteerOutcome.NotAttempted
                    : CalsaBex.ClaudeHelper.AI.Models.AISteerOutcome.Delivered,
                ProviderSessionId = providerSessionId
            });
        }

        return chunks;
    }

    public void Dispose()
    {
        // Detaching first stops new steers reaching a handle whose outcomes are no longer
        // observed; outcomes still queued are not drained here.
        _channel.Detach();
        Handle.OutcomeObserved -= _outcomeHandler;
    }

    private async Task<CalsaBex.ClaudeHelper.AI.Models.AISteerResult> SteerAsync(
        string steerId, string text, CancellationToken cancellationToken)
    {
        var result = await Handle.SteerAsync(steerId, text, cancellationToken).ConfigureAwait(false);
        // Any result other than Delivered is reported to the channel as NotAttempted.
        return result == OmpSteerResult.Delivered
            ? CalsaBex.ClaudeHelper.AI.Models.AISteerResult.Delivered
            : CalsaBex.ClaudeHelper.AI.Models.AISteerResult.NotAttempted;
    }
}
