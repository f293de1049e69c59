/*
 * Holds four string reason codes for concurrency overclock decisions, as exact lowercase,
 * hyphenated values.
 */
namespace CalsaBex.Orleans;

public static class ConcurrencyOverclockReasonCodes
{
    public const string NotAtLimit = "not-at-limit";
    public const string Cooldown = "cooldown";
    public const string Active = "active";
    public const string Ineligible = "ineligible";
}
