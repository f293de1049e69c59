/*
 * Wraps one SDK message with its type, a success flag and a UTC timestamp.
 */
using CalsaBex.ClaudeHelper.Types;

namespace CalsaBex.ClaudeHelper;

public class ClaudeStreamMessage
{
  public string Type { get; set; } = string.Empty;

  public IMessage Message { get; set; }

  public bool IsSuccess { get; set; }

  public DateTime Timestamp { get; set; } = DateTime.UtcNow;
}
