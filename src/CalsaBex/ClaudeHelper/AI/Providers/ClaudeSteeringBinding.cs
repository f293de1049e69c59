using System.Collections.Concurrent;
using TallaTia.Libs.Core.Transport;
using TallaTia.Libs.Providers.ClaudeCode;
using CalsaBex.ClaudeHelper.AI.Models;
using CalsaBex.ClaudeHelper.Types;
using BundledClaudeRunSteering = TallaTia.Libs.Providers.ClaudeCode.ClaudeRunSteering;
using BundledClaudeSteerOutcome = TallaTia.Libs.Providers.ClaudeCode.ClaudeSteerOutcome;
using BundledClaudeSteerOutcomeEventArgs = TallaTia.Libs.Providers.ClaudeCode.ClaudeSteerOutcomeEventArgs;
using BundledClaudeSteerResult = TallaTia.Libs.Providers.ClaudeCode.ClaudeSteerResult;

namespace CalsaBex.ClaudeHelper.AI.Providers;

/// <summary>
/// Guide-steering wiring for one Claude Code run, in both directions.
///
/// In: the <see cref="AIRunSteering"/> channel is attached to the bundled
/// library's own <see cref="BundledClaudeRunSteering"/> handle, so steer
/// requests made on the channel are delivered through the library.
///
/// Out: outcomes the library reports back are queued here and drained as
/// steer-outcome messages.
/// </summary>
internal sealed class ClaudeSteeringBinding : IDisposable
{
    private readonly AIRunSteering _channel;
    private readonly ConcurrentQueue<BundledClaudeSteerOutcomeEventArgs> _outcomes = new();

    private ClaudeSteeringBinding(AIRunSteering channel)
    {
        _channel = channel;
        Handle = new BundledClaudeRunSteering();

        // The handler only queues outcomes, so the library's thread never builds messages;
        // TakeOutcomeMessages turns them into messages later, on the caller's thread.
        Handle.OutcomeObserved += (_, args) => _outcomes.Enqueue(args);
        // Attach comes after the handle and its handler exist, so a steer arriving through the
        // channel always finds a live handle.
        channel.Attach(SteerAsync);
    }

    /// <summary>The handle lent to the task options; its identity stays stable.</summary>
    public BundledClaudeRunSteering Handle { get; }

    /// <summary>
    /// With no channel there is nothing to steer, so callers get null and skip the wiring.
    /// </summary>
    public static ClaudeSteeringBinding? TryCreate(AIRunSteering? channel) =>
        channel is null ? null : new ClaudeSteeringBinding(channel);

    public IReadOnlyList<CliMessage> TakeOutcomeMessages()
    {
        IList<CliMessage> drained = [];
        // Drains only what is queued at this moment; outcomes arriving later wait for the next
        // call. An empty queue yields an empty list.
        while (_outcomes.TryDequeue(out var args))
        {
            // Every library outcome other than Accepted is reported as Cancelled.
            var outcome = args.Outcome == BundledClaudeSteerOutcome.Accepted
                ? AISteerOutcome.Accepted
                : AISteerOutcome.Cancelled;
            drained.Add(SteerOutcomeMessage.ToCliMessage(args.SteerId, outcome));
        }
        return (IReadOnlyList<CliMessage>)drained;
    }

    /// <summary>
    /// Only detaches the channel; the handle and any outcomes still queued are left as they are.
    /// </summary>
    public void Dispose() => _channel.Detach();

    private async Task<AISteerResult> SteerAsync(
        string steerId,
        string text,
        CancellationToken cancellationToken)
    {
        var result = await Handle.SteerAsync(steerId, text, cancellationToken).ConfigureAwait(false);
        // Any library result other than Delivered counts as NotDelivered.
        return result == BundledClaudeSteerResult.Delivered
            ? AISteerResult.Delivered
            : AISteerResult.NotDelivered;
    }
}
