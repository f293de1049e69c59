/*
 * Carries chat image metadata inside a system message as a hidden marker and later recovers or
 * strips it. Items are serialized to JSON with web defaults, UTF-8 encoded, base64 encoded and
 * wrapped between MarkerPrefix and MarkerSuffix at the end of the message;
 * TryExtractFromSystemMessage reverses this for the last marker, and RemoveMarkers deletes every
 * marker without decoding.
 */
using System.Text;
using System.Text.Json;
using CalsaBex.Models;

namespace CalsaBex.ClaudeHelper.AI.Mappers;

public sealed record ChatImageExecutionContextItem
{
    public required string SessionId { get; init; }
    public required string ImageId { get; init; }
    public required string FileName { get; init; }
    public required string ContentType { get; init; }
    public required string StoragePath { get; init; }
    public required string CalreroImageUrl { get; init; }
}

public static class ChatImageExecutionContextCodec
{
    /// <summary>
    /// The base64 alphabet has no '-', so the first "--&gt;" after the prefix always ends the
    /// payload.
    /// </summary>
    private const string MarkerPrefix = "<!--PCODE_CHAT_IMAGES:";
    private const string MarkerSuffix = "-->";

    private static readonly JsonSerializerOptions SerializerOptions = new(JsonSerializerDefaults.Web);

    public static IReadOnlySet<AIProviderType> InlineMarkerExecutors { get; } = new HashSet<AIProviderType>
    {
        AIProviderType.ClaudeCodeCli,
        AIProviderType.CodexCli,
        AIProviderType.GitHubCopilot,
        AIProviderType.CodebuddyCli,
        AIProviderType.OpenCodeCli,
        AIProviderType.HermesCli,
        AIProviderType.GeminiCli,
        AIProviderType.KimiCli,
    };

    public static string AppendToSystemMessage(string? systemMessage, IReadOnlyList<ChatImageExecutionContextItem> items)
    {
        // With no items the message is returned unchanged, including null.
        if (items.Count == 0)
        {
            return systemMessage!;
        }

        var json = JsonSerializer.Serialize(items, SerializerOptions);
        var marker = MarkerPrefix + Convert.ToBase64String(Encoding.UTF8.GetBytes(json)) + MarkerSuffix;

        // A non-blank message is trimmed at the end and separated from the marker by a blank line;
        // a blank or null message is replaced by the marker alone.
        if (!string.IsNullOrWhiteSpace(systemMessage))
        {
            return systemMessage.TrimEnd() + Environment.NewLine + Environment.NewLine + marker;
        }

        return marker;
    }

    public static string? RemoveMarkers(string? systemMessage)
    {
        if (string.IsNullOrEmpty(systemMessage))
        {
            return systemMessage;
        }

        var content = systemMessage;
        // Markers are removed from the last one backwards, and an unterminated marker is cut to
        // the end of the text; "Hi\n\n<!--PCODE_CHAT_IMAGES:abc-->" becomes "Hi", and text holding
        // only markers becomes null.
        while (true)
        {
            var startIndex = content.LastIndexOf(MarkerPrefix, StringComparison.Ordinal);
            if (startIndex < 0)
            {
                break;
            }

            var suffixIndex = content.IndexOf(MarkerSuffix, startIndex + MarkerPrefix.Length, StringComparison.Ordinal);
            var endIndex = suffixIndex < 0 ? content.Length : suffixIndex + MarkerSuffix.Length;
            content = content[..startIndex] + content[endIndex..];
            content = content.TrimEnd();
        }

        return string.IsNullOrWhiteSpace(content) ? null : content;
    }

    public static bool TryExtractFromSystemMessage(
        string? systemMessage,
        out string? cleanSystemMessage,
        out IReadOnlyList<ChatImageExecutionContextItem> items)
    {
        cleanSystemMessage = systemMessage;
        items = [];

        if (string.IsNullOrWhiteSpace(systemMessage))
        {
            return false;
        }

        // Only the last marker is decoded; any earlier markers stay in the cleaned message.
        var startIndex = systemMessage.LastIndexOf(MarkerPrefix, StringComparison.Ordinal);
        if (startIndex < 0)
        {
            return false;
        }

        var suffixIndex = systemMessage.IndexOf(MarkerSuffix, startIndex + MarkerPrefix.Length, StringComparison.Ordinal);
        if (suffixIndex < 0)
        {
            return false;
        }

        var base64 = systemMessage[(startIndex + MarkerPrefix.Length)..suffixIndex];

        try
        {
            // Invalid base64 or JSON throws here, and the catch returns false with the original
            // message and no items.
            var json = Encoding.UTF8.GetString(Convert.FromBase64String(base64));
            var parsed = JsonSerializer.Deserialize<List<ChatImageExecutionContextItem>>(json, SerializerOptions) ?? [];
            // A payload of "[]" or JSON null gives an empty list and returns false with the marker
            // left in place.
            if (parsed.Count == 0)
            {
                return false;
            }

            cleanSystemMessage = (systemMessage[..startIndex] + systemMessage[(suffixIndex + MarkerSuffix.Length)..]).TrimEnd();
            items = parsed;
            return true;
        }
        catch
        {
            cleanSystemMessage = systemMessage;
            items = [];
            return false;
        }
    }
}
