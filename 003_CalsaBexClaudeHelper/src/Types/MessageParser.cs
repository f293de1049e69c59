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
            message.Data[property.Name] = property.Value.Clone();
        }

        return message;
    }
}
