namespace CalsaBex.ClaudeHelper.AI.Models;

/// <summary>
/// Provider-reported outcome of one or more steering inputs delivered during a turn.
/// </summary>
public enum AISteerOutcome
{
    /// <summary>
    /// Consumed is 0, so a default-initialized outcome reads as Consumed.
    /// </summary>
    Consumed = 0,
    NotConsumed = 1,
    Accepted,
    Rejected,
    Cancelled,
    Delivered,
    NotAttempted,
    Failed,
    Acknowledged,
    Applied,
    MergedIntoFollowUpPrompt
}
