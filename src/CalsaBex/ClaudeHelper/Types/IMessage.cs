namespace CalsaBex.ClaudeHelper.Types;

/// <summary>
/// One message of a Claude Code stream-json run.
/// </summary>
public interface IMessage
{
    string Type { get; }

    /// <summary>
    /// The line as Claude wrote it.
    /// </summary>
    string? RawJson { get; set; }
}
