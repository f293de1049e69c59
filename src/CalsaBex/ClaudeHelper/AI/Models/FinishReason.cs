namespace CalsaBex.ClaudeHelper.AI.Models;

/// <summary>
/// Represents the reason why an AI response completed.
/// </summary>
public enum FinishReason
{
    /// <summary>
    /// Response completed successfully with normal stop.
    /// </summary>
    Stop,

    /// <summary>
    /// Response was truncated due to maximum token limit.
    /// </summary>
    Length,

    /// <summary>
    /// Response included tool calls that need to be executed.
    /// </summary>
    ToolCalls,

    /// <summary>
    /// Response was filtered due to content policy.
    /// </summary>
    ContentFilter,

    /// <summary>
    /// Unknown reason (not specified by the provider).
    /// </summary>
    Unknown,
    Error
}
