namespace CalsaBex.ClaudeHelper.AI.Models;

/// <summary>
/// Represents the role of a message sender in a conversation.
/// </summary>
public enum MessageRole
{
    /// <summary>
    /// System message providing context or instructions.
    /// </summary>
    System,

    /// <summary>
    /// Message from the human user.
    /// </summary>
    User,

    /// <summary>
    /// Message from the AI assistant.
    /// </summary>
    Assistant,

    /// <summary>
    /// Tool call result message.
    /// </summary>
    Tool
}
