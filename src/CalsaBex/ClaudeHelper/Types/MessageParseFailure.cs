using CalsaBex.ClaudeHelper.Exceptions;

namespace CalsaBex.ClaudeHelper.Types;

/// <summary>
/// Why a raw stream-json line could not be parsed, with a short preview of the line.
/// </summary>
public sealed class MessageParseFailure
{
    private const int PreviewLength = 200;

    public MessageParseFailure(string failureCode, string? rawJson, string? detail)
    {
        FailureCode = failureCode;
        RawJson = rawJson;
        Detail = detail;
        PayloadPreview = rawJson is null || rawJson.Length <= PreviewLength
            ? rawJson ?? string.Empty
            : rawJson[..PreviewLength];
    }

    public string FailureCode { get; }

    public string? RawJson { get; }

    public string? Detail { get; }

    public string PayloadPreview { get; }

    public MessageParseException ToException()
        => new($"Claude message parse failed ({FailureCode}){(Detail is null ? string.Empty : ": " + Detail)}", RawJson);
}

/// <summary>
/// The outcome of <see cref="MessageParser.TryParseMessage"/>: a message or a failure.
/// </summary>
public sealed class MessageParseResult
{
    private MessageParseResult(IMessage? message, MessageParseFailure? failure)
    {
        Message = message;
        Failure = failure;
    }

    public IMessage? Message { get; }

    public MessageParseFailure? Failure { get; }

    public bool IsSuccess => Failure is null;

    public static MessageParseResult Succeeded(IMessage message) => new(message, null);

    public static MessageParseResult Failed(MessageParseFailure failure) => new(null, failure);
}
