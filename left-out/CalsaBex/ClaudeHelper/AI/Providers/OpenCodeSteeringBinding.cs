/*
 * Bridges a provider-neutral AIRunSteering channel to an OpenCodeRunSteering handle in both
 * directions. The channel is handed SteerAsync, whose OpenCode result is reduced to Accepted or
 * Failed. Outcome events raised on the handle become SteerOutcome streaming chunks passed to the
 * emit callback. Dispose detaches the channel and unsubscribes the handler, undoing both links.
 */
using CalsaBex.ClaudeHelper.AI.Models;
using TallaTia.Libs.Providers.OpenCode;

namespace CalsaBex.ClaudeHelper.AI.Providers;

internal sealed class OpenCodeSteeringBinding : IDisposable
{
    private readonly AIRunSteering _channel;
    private readonly Action<AIStreamingChunk> _emit;
    private readonly EventHandler<OpenCodeSteerOutcomeEventArgs> _outcomeHandler;

    private OpenCodeSteeringBinding(
        AIRunSteering channel,
        Action<AIStreamingChunk> emit)
    {
        _channel = channel;
        _emit = emit;
        Handle = new OpenCodeRunSteering();
        _outcomeHandler = (_, args) => _emit(CreateOutcomeChunk(args));
        Handle.OutcomeObserved += _outcomeHandler;
        channel.Attach(SteerAsync);
    }

    public OpenCodeRunSteering Handle { get; }

    /// <summary>
    /// Returns null when either the channel or the emit callback is missing, so no handle is
    /// created or attached in that case.
    /// </summary>
    public static OpenCodeSteeringBinding? TryCreate(
        AIRunSteering? channel,
        Action<AIStreamingChunk>? emit)
        => channel is not null && emit is not null
            ? new OpenCodeSteeringBinding(channel, emit)
            : null;

    public void Dispose()
    {
        _channel.Detach();
        Handle.OutcomeObserved -= _outcomeHandler;
    }

    /// <summary>
    /// Any outcome other than Acknowledged is reported as Failed, and the chunk carries empty
    /// content and does not mark the stream complete.
    /// </summary>
    private static AIStreamingChunk CreateOutcomeChunk(OpenCodeSteerOutcomeEventArgs args)
        => new()
        {
            Content = string.Empty,
            Type = StreamingChunkType.SteerOutcome,
            IsComplete = false,
            SteerId = args.SteerId,
            SteerOutcome = args.Outcome is OpenCodeSteerOutcome.Acknowledged
                ? AISteerOutcome.Acknowledged
                : AISteerOutcome.Failed,
        };

    private async Task<AISteerResult> SteerAsync(
        string steerId,
        string text,
        CancellationToken cancellationToken)
        => await Handle.SteerAsync(steerId, text, cancellationToken).ConfigureAwait(false)
            is OpenCodeSteerResult.Accepted
                ? AISteerResult.Accepted
                : AISteerResult.Failed;
}
