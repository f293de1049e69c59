/*
 * Lowercase auto-task dispatch status names, held as string constants rather than an enum.
 */
namespace CalsaBex.Models;

public static class AutoTaskDispatchStatus
{
    public const string Queued = "queued";
    public const string Dispatching = "dispatching";
    public const string Dispatched = "dispatched";
    public const string Failed = "failed";
}
