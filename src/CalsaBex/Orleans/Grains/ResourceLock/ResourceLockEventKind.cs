/*
 * Eight resource-lock event kinds, each pinned to an explicit integer value from zero to seven.
 */
namespace CalsaBex.Orleans.Grains.ResourceLock;

public enum ResourceLockEventKind
{
    Granted = 0,
    HandedOver = 1,
    ClaimConfirmed = 2,
    Enqueued = 3,
    Lost = 4,
    Released = 5,
    Requisitioned = 6,
    QueueExpired = 7
}
