/*
 * Pairs a lock id and its state with a waiter-deadline map that the constructor always creates
 * empty.
 */
namespace CalsaBex.Orleans.Grains.ResourceLock;

public sealed class ResourceLockMachineContext
{
    public ResourceLockMachineContext(
        string lockId,
        ResourceLockState state)
    {
        LockId = lockId;
        State = state;
        // Keys compare ordinally, so lookups need an exact, case-sensitive match.
        WaiterDeadlines = new Dictionary<string, DateTime>(
            StringComparer.Ordinal);
    }

    public string LockId { get; }

    public ResourceLockState State { get; }

    public Dictionary<string, DateTime> WaiterDeadlines { get; }
}
