using Orleans;
using Orleans.Runtime;
using CalsaBex.Models;

namespace CalsaBex.Orleans;

/// <summary>
/// Production registrar for the scheduled message dispatcher.
/// The dispatcher owns in-memory scheduling and database lifecycle claim/start semantics.
/// </summary>
internal sealed class GrainScheduledMessageDispatchRegistrar(IGrainFactory grainFactory) : IScheduledMessageDispatchRegistrar
{
    // Public work such as StartSessionExecution is scheduled asynchronously. Confirm
    // the dispatcher has absorbed the latest due time for this session before the
    // public call returns, so an immediate dispatch probe cannot miss it.
    internal static readonly TimeSpan ConfirmationTimeout = TimeSpan.FromSeconds(3);
    internal static readonly TimeSpan ConfirmationPollInterval = TimeSpan.FromMilliseconds(50);

    public async Task RegisterAsync(SessionId sessionId, DateTime dueAtUtc)
    {
        var dispatcher = grainFactory.GetScheduledMessageDispatcherGrain();
        // Start the dispatcher before registering so the due time goes into a running scheduler.
        await dispatcher.EnsureStartedAsync();
        await dispatcher.RegisterAsync(sessionId.Value, dueAtUtc);

        var deadline = DateTime.UtcNow + ConfirmationTimeout;
        while (true)
        {
            var observedDue = await dispatcher.GetEarliestDueAsync(sessionId.Value);
            // An earlier or equal due time already covers this request, so it counts as confirmed.
            if (observedDue.HasValue && observedDue.Value <= dueAtUtc)
            {
                return;
            }

            // Checked after a probe so at least one confirmation attempt is always made; throws
            // after about three seconds, about 60 polls.
            if (DateTime.UtcNow >= deadline)
            {
                throw new InvalidOperationException(
                    $"The scheduled message dispatcher did not confirm the due time for session {sessionId.Value}.");
            }

            await Task.Delay(ConfirmationPollInterval);
        }
    }

    public Task UnregisterAsync(SessionId sessionId)
    {
        return grainFactory.GetScheduledMessageDispatcherGrain()
            .UnregisterAsync(sessionId.Value);
    }
}
