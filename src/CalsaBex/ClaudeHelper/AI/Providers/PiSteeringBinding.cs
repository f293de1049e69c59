using CalsaBex.ClaudeHelper.AI.Models;
using TallaTia.Libs.Providers.Pi;

namespace CalsaBex.ClaudeHelper.AI.Providers;

/// <summary>
/// Bridges a CLR <see cref="AIRunSteering"/> channel onto a package
/// <see cref="PiRunSteering"/> handle for the duration of one run. The channel is
/// type-erased so the neutral core namespace stays free of any
/// <c>TallaTia.Libs.Providers.Pi</c> identity; this binding owns that seam.
/// <para>Created on the submitting task and attaches a steer outcome capture
/// before any steering traffic flows. Package steer outcomes arrive on the
/// package event path; they are buffered and emitted as public
/// <see cref="AIStreamingChunk"/> items on the run path so diagnostics and
/// debug streaming can observe them.</para></summary>
internal sealed class PiSteeringBinding : IDisposable
{
    private readonly AIRunSteering _channel;
    private readonly EventHandler<PiSteerOutcomeEventArgs> _outcomeHandler;
    private readonly System.Collections.Concurrent.ConcurrentQueue<PiSteerOutcomeEventArgs> _outcomes = new();

    private PiSteeringBinding(AIRunSteering channel)
    {
        // The outcome handler is attached before the channel is, so no outcome raised by a steer
        // sent through the channel can be missed.
        _channel = channel;
        Handle = new PiRunSteering();
        // The queue is concurrent because outcomes arrive on the package event path while
        // TakeOutcomeChunks drains on the run path.
        _outcomeHandler = (_, args) => _outcomes.Enqueue(args);
        Handle.OutcomeObserved += _outcomeHandler;
        channel.Attach(SteerAsync);
    }

    /// <summary>The package handle Pi reads through its steering seam.</summary>
    public PiRunSteering Handle { get; }

    /// <summary>Attaches the channel and exposes the handle, or <c>null</c> when
    /// the request carries no steering channel (no seam is given to Pi).</summary>
    public static PiSteeringBinding? TryCreate(AIRunSteering? channel)
    {
        return channel is null ? null : new PiSteeringBinding(channel);
    }

    /// <summary>Removes and returns buffered package outcomes as public
    /// <see cref="AIStreamingChunk"/> items so they appear on the run path.</summary>
    public IReadOnlyList<AIStreamingChunk> TakeOutcomeChunks(string? providerSessionId)
    {
        var chunks = new List<AIStreamingChunk>();
        // Each outcome is dequeued once, so repeated calls never emit the same outcome twice.
        while (_outcomes.TryDequeue(out var outcome))
        {
            chunks.Add(new AIStreamingChunk
            {
                Content = string.Empty,
                Type = StreamingChunkType.SteerOutcome,
                IsComplete = false,
                SteerId = outcome.SteerId,
                SteerOutcome = outcome.Outcome == PiSteerOutcome.Delivered
                    ? AISteerOutcome.Delivered
                    : AISteerOutcome.Failed,
                ProviderSessionId = providerSessionId,
            });
        }
        return chunks;
    }

    public void Dispose()
    {
        // Detaching first stops new steers from reaching the handle before its outcome handler is
        // removed; outcomes still queued are not emitted after this.
        _channel.Detach();
        Handle.OutcomeObserved -= _outcomeHandler;
    }

    private async Task<AISteerResult> SteerAsync(
        string steerId,
        string text,
        CancellationToken cancellationToken)
    {
        var result = await Handle.SteerAsync(steerId, text, cancellationToken).ConfigureAwait(false);
        // Any result other than Accepted is surfaced as NotActive.
        return result == PiSteerResult.Accepted ? AISteerResult.Accepted : AISteerResult.NotActive;
    }
}
