namespace CalsaBex.ClaudeHelper.AI.Models;

/// <summary>
/// Lifecycle status for a provider tool call.
/// </summary>
public enum AIToolCallLifecycleStatus
{
    /// <summary>
    /// Running is 0, so a default-initialized status reads as Running.
    /// </summary>
    Running = 0,
    Completed = 1,
    Failed = 2
}
