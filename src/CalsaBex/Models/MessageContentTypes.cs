namespace CalsaBex.Models;

/// <summary>
/// Content block type enumeration for structured messages
/// </summary>
public enum ContentBlockType
{
    /// <summary>
    /// Numbering starts at 1, so a default-zero ContentBlockType matches no named block.
    /// </summary>
    Text = 1,
    Thinking = 2,
    ToolUse = 3,
    ToolResult = 4,
    Image = 5,
    Document = 6,
    CodeExecution = 7,
    WebSearch = 8,
    Result = 9
}

/// <summary>
/// Error type enumeration
/// </summary>
public enum ErrorType
{
    RateLimit = 0,
    ServiceTier = 1,
    Unknown = 2,
    InvalidMessage = 3
}
