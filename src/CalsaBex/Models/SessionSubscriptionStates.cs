/*
 * Two sets of subscription state strings. The verification set repeats both access-state values
 * and adds "not-subscribed" and "missing".
 */
namespace CalsaBex.Models;

public static class SessionSubscriptionAccessState
{
    public const string Active = "active";
    public const string InactiveReadable = "inactive-readable";
}

public static class SessionSubscriptionVerificationState
{
    public const string Active = "active";
    public const string InactiveReadable = "inactive-readable";
    public const string NotSubscribed = "not-subscribed";
    public const string Missing = "missing";
}
