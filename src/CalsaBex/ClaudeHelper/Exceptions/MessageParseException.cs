namespace CalsaBex.ClaudeHelper.Exceptions;

/// <summary>
/// A stream-json line that could not be read as a Claude message.
/// </summary>
public class MessageParseException : Exception
{
    public MessageParseException(string message, string? rawJson, Exception? innerException = null)
        : base(message, innerException)
    {
        RawJson = rawJson;
    }

    public string? RawJson { get; }
}
