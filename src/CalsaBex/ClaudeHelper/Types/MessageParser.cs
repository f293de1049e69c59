/*
 * Converts Claude Code stream-json lines into IMessage objects by their "type" string. Assistant,
 * user and result lines map to their own classes, and system lines also keep every top-level
 * property in Data. ParseMessage throws MessageParseException for an unknown type or a malformed
 * body. TryParseMessage takes raw text, checks the line's shape first, and returns a
 * MessageParseResult with a failure code instead of throwing.
 */
using System.Text.Json;
using CalsaBex.ClaudeHelper.Exceptions;
using TallaTia.Libs.Core.Transport;

namespace CalsaBex.ClaudeHelper.Types;

/// <summary>
/// Turns the lines of a Claude Code stream-json run into typed messages.
/// </summary>
public static class MessageParser
{
    public static IMessage ParseMessage(CliMessage message)
        => ParseMessage(message.Type, message.Content);

    public static IMessage ParseMessage(string type, JsonElement content)
    {
        // Captured before parsing, so the exception carries the exact text even when
        // deserialization fails.
        var raw = content.GetRawText();
        try
        {
            IMessage parsed = type switch
            {
                "assistant" => content.Deserialize<AssistantMessage>()!,
                "user" => content.Deserialize<UserMessage>()!,
                "result" => content.Deserialize<ResultMessage>()!,
                "system" => ParseSystem(content),
                _ => throw new MessageParseException($"Unknown message type '{type}'.", raw),
            };
            // Every successful parse keeps the raw line on the message.
            parsed.RawJson = raw;
            return parsed;
        }
        catch (JsonException exception)
        {
            throw new MessageParseException($"Malformed '{type}' message: {exception.Message}", raw, exception);
        }
    }

    private static SystemMessage ParseSystem(JsonElement content)
    {
        var message = content.Deserialize<SystemMessage>()!;
        foreach (var property in content.EnumerateObject())
        {
            // Clone detaches each value from its source document, which TryParseMessage disposes
            // after parsing; without it, Data would hold elements of a disposed document.
            message.Data[property.Name] = property.Value.Clone();
        }

        return message;
    }

    /// <summary>
    /// Parses one raw stream-json line without throwing: a line that is not a JSON object with a
    /// non-empty "type", or that does not deserialize, comes back as a failure with its code.
    /// </summary>
    public static MessageParseResult TryParseMessage(string rawJson)
    {
        JsonDocument document;
        try
        {
            document = JsonDocument.Parse(rawJson);
        }
        catch (JsonException exception)
        {
            return MessageParseResult.Failed(new MessageParseFailure("invalid_json", rawJson, exception.Message));
        }

        // The document is disposed when this block ends; the clones made in ParseSystem stay valid
        // after that.
        using (document)
        {
            var root = document.RootElement;
            if (root.ValueKind != JsonValueKind.Object)
            {
                return MessageParseResult.Failed(new MessageParseFailure("top_level_non_object", rawJson, null));
            }

            // A line with "type": 5 fails here as missing_type, since only a JSON string counts.
            if (!root.TryGetProperty("type", out var typeElement) || typeElement.ValueKind != JsonValueKind.String)
            {
                return MessageParseResult.Failed(new MessageParseFailure("missing_type", rawJson, null));
            }

            var type = typeElement.GetString();
            // A line with "type": "  " passes the check above but fails here as empty_type.
            if (string.IsNullOrWhiteSpace(type))
            {
                return MessageParseResult.Failed(new MessageParseFailure("empty_type", rawJson, null));
            }

            try
            {
                return MessageParseResult.Succeeded(ParseMessage(type, root));
            }
            catch (MessageParseException exception)
            {
                // Unknown types and malformed bodies both end up as invalid_message, with the
                // exception text as the detail.
                return MessageParseResult.Failed(new MessageParseFailure("invalid_message", rawJson, exception.Message));
            }
        }
    }
}
