/*
 * Four lowercase status strings for a Calrero task dispatch; these constants impose no order among
 * them.
 */
namespace CalsaBex.Models;

public static class CalreroTaskDispatchStatus
{
    public const string Queued = "queued";
    public const string Dispatching = "dispatching";
    public const string Dispatched = "dispatched";
    public const string Failed = "failed";
}
