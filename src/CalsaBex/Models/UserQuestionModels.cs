/*
 * Numeric limits for user question answers and batches, alongside lowercase string codes for batch
 * statuses and invalid-answer reasons. These classes only declare the values and do not check
 * them.
 */
namespace CalsaBex.Models;

public static class UserQuestionBatchLimits
{
    public const int MaxItems = 32;
}

public static class UserQuestionLimits
{
    /// <summary>
    /// A submitted answer must never exceed this limit.
    /// </summary>
    public const int MaxAnswerLength = 2000;

    /// <summary>
    /// Upper bound on the number of values per question.
    /// </summary>
    public const int MaxValuesPerQuestion = 20;
}

public static class UserQuestionBatchStatuses
{
    public const string Completed = "completed";
    public const string Partial = "partial";
    public const string Invalid = "invalid";
}

public static class UserQuestionInvalidReasons
{
    /// <summary>
    /// Reason codes are lowercase words joined by hyphens, such as "too-many-values".
    /// </summary>
    public const string AnswerCount = "answer-count";
    public const string EmptyAnswer = "empty-answer";
    public const string DuplicateQuestion = "duplicate-question";
    public const string UnknownQuestion = "unknown-question";
    public const string TooLong = "too-long";
    public const string TooManyValues = "too-many-values";
    public const string EmptyBatch = "empty-batch";
    public const string TooManyItems = "too-many-items";
    public const string DuplicateItem = "duplicate-item";
}
