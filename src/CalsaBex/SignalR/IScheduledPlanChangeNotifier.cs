/*
 * Signals that one project's scheduled plans changed; the cancellation token defaults to none.
 */
namespace CalsaBex.SignalR;

public interface IScheduledPlanChangeNotifier
{
    Task NotifyScheduledPlansChangedAsync(Guid projectId, CancellationToken cancellationToken = default);
}
