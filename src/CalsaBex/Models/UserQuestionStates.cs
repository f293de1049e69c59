/*
 * String values for a user question's state and for the outcome of an answer attempt, all
 * lowercase and hyphenated where multi-word.
 */
namespace CalsaBex.Models;

public static class UserQuestionStates
{
    public const string Pending = "pending";
    public const string Answered = "answered";
    public const string Expired = "expired";
    public const string Cancelled = "cancelled";
}

public static class UserQuestionAnswerOutcomes
{
    public const string Delivered = "delivered";
    public const string Resumed = "resumed";
    public const string AlreadyAnswered = "already-answered";
    /// <summary>
    /// Same text as UserQuestionStates.Cancelled, so a bare "cancelled" does not show which set it
    /// belongs to.
    /// </summary>
    public const string Cancelled = "cancelled";
    public const string NotFound = "not-found";
    public const string Invalid = "invalid";
    public const string Failed = "failed";
}
