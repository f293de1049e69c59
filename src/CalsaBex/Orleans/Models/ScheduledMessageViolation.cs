/*
 * Five scheduled-message violation kinds, numbered explicitly from zero to four.
 */
namespace CalsaBex.Orleans.Models;

public enum ScheduledMessageViolation
{
    EmptyContent = 0,
    DueTimeNotUtc = 1,
    DueTimeNotInFuture = 2,
    BeyondHorizon = 3,
    LimitReached = 4
}
