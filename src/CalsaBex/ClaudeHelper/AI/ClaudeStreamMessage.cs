using CalsaBex.ClaudeHelper.Types;

namespace CalsaBex.ClaudeHelper.AI;

/// <summary>
/// One message in a Claude stream, with its type, payload and success flag; the timestamp defaults
/// to creation time in UTC.
/// </summary>
public sealed class ClaudeStreamMessage
{
    /// <summary>
    /// Gets or sets the message type
    /// </summary>
    public string Type { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the message timestamp
    /// </summary>
    public DateTime Timestamp { get; set; } = DateTime.UtcNow;

    /// <summary>
    /// Gets or sets the message payload
    /// </summary>
    public IMessage? Message { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether the stream message was successful
    /// </summary>
    public bool IsSuccess { get; set; }
}
