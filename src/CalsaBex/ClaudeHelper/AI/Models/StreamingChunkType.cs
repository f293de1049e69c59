namespace CalsaBex.ClaudeHelper.AI.Models;

/// <summary>
/// Represents the type of streaming chunk received from an AI provider.
/// </summary>
public enum StreamingChunkType
{
    /// <summary>
    /// Incremental content delta (new tokens).
    /// </summary>
    ContentDelta,
    /// <summary>
    /// The explicit 4 lets the members around it keep ContentDelta 0, ToolCallDelta 1, Metadata 2
    /// and Error 3.
    /// </summary>
    ThinkingDelta = 4,

    /// <summary>
    /// Tool call request from the AI.
    /// </summary>
    ToolCallDelta = 1,

    /// <summary>
    /// Metadata update (usage, duration, etc.).
    /// </summary>
    Metadata,

    /// <summary>
    /// Error occurred during streaming.
    /// </summary>
    Error,

    /// <summary>
    /// The agent requests user input for a pending tool call.
    /// </summary>
    UserQuestion = 5,

    /// <summary>
    /// A snapshot of provider-owned agent work used by the UI for active activity display.
    /// </summary>
    AgentWorkSnapshot,

    /// <summary>
    /// Provider outcome for one or more steering messages delivered during this turn.
    /// </summary>
    SteerOutcome,

    /// <summary>
    /// Implicitly 8, following UserQuestion 5, AgentWorkSnapshot 6 and SteerOutcome 7.
    /// </summary>
    Notice,

    /// <summary>
    /// Older name of <see cref="ContentDelta"/>, still used by the Claude stream adapter.
    /// </summary>
    Content = ContentDelta,

    /// <summary>
    /// Older name of <see cref="ToolCallDelta"/>.
    /// </summary>
    ToolCall = ToolCallDelta
}
