/*
 * Models the content blocks of Claude messages as a class hierarchy with a ContentType tag and
 * reads them from JSON polymorphically. ContentBaseJsonConverter picks the subclass from the
 * block's "type" string. It falls back to a bare ContentBase for types it does not list and for
 * non-object values. ContentListJsonConverter reads content lists written as null, as a bare
 * string or as an array, and drops null entries. Both converters write each block by its runtime
 * type, so subclass fields are written out.
 */
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace CalsaBex.ClaudeHelper.Messaging;

/// <summary>
/// Unknown is what a plain ContentBase reports, and the converter returns one for unlisted types.
/// </summary>
public enum ContentType
{
    Unknown,
    Text,
    Thinking,
    RedactedThinking,
    ToolUse,
    ToolResult,
    Image,
    Document,
    BashCodeExecutionToolResult,
    BashCodeExecutionResult,
}

/// <summary>
/// Sources read this from their "type" string through JsonStringEnumConverter, which matches member
/// names without regard to case, so "base64" becomes Base64.
/// </summary>
public enum SourceType
{
    Base64,
    Url,
    Text,
    File,
}

/// <summary>
/// One content block of a Claude message, told apart by its "type".
/// </summary>
[JsonConverter(typeof(ContentBaseJsonConverter))]
public class ContentBase
{
    /// <summary>
    /// Ignored in JSON: the tag is fixed by the subclass, and the converter reads the payload's
    /// "type" string instead.
    /// </summary>
    [JsonIgnore]
    public virtual ContentType Type => ContentType.Unknown;
}

public class TextContent : ContentBase
{
    public override ContentType Type => ContentType.Text;

    [JsonPropertyName("text")]
    public string? Text { get; set; }
}

public class ThinkingContent : ContentBase
{
    public override ContentType Type => ContentType.Thinking;

    [JsonPropertyName("thinking")]
    public string? Thinking { get; set; }

    [JsonPropertyName("signature")]
    public string? Signature { get; set; }
}

public class ToolUseContent : ContentBase
{
    public override ContentType Type => ContentType.ToolUse;

    [JsonPropertyName("id")]
    public string? Id { get; set; }

    [JsonPropertyName("name")]
    public string? Name { get; set; }

    /// <summary>
    /// Kept as an untyped JsonNode, so any input shape is preserved for the caller to read.
    /// </summary>
    [JsonPropertyName("input")]
    public JsonNode? Input { get; set; }
}

public class ToolResultContent : ContentBase
{
    public override ContentType Type => ContentType.ToolResult;

    [JsonPropertyName("tool_use_id")]
    public string? ToolUseId { get; set; }

    /// <summary>
    /// Uses the list converter, so a tool result whose content is a bare string becomes one
    /// TextContent block.
    /// </summary>
    [JsonPropertyName("content")]
    [JsonConverter(typeof(ContentListJsonConverter))]
    public List<ContentBase> Content { get; set; } = new();

    [JsonPropertyName("is_error")]
    public bool? IsError { get; set; }
}

public class ImageSource
{
    [JsonPropertyName("type")]
    [JsonConverter(typeof(JsonStringEnumConverter<SourceType>))]
    public SourceType Type { get; set; }

    [JsonPropertyName("media_type")]
    public string? MediaType { get; set; }

    [JsonPropertyName("data")]
    public string? Data { get; set; }

    [JsonPropertyName("url")]
    public string? Url { get; set; }
}

public class ImageContent : ContentBase
{
    public override ContentType Type => ContentType.Image;

    [JsonPropertyName("source")]
    public ImageSource? Source { get; set; }
}

public class DocumentSource
{
    [JsonPropertyName("type")]
    [JsonConverter(typeof(JsonStringEnumConverter<SourceType>))]
    public SourceType Type { get; set; }

    [JsonPropertyName("media_type")]
    public string? MediaType { get; set; }

    [JsonPropertyName("data")]
    public string? Data { get; set; }

    [JsonPropertyName("url")]
    public string? Url { get; set; }

    /// <summary>
    /// Prefers the URL, then the inline data, and gives an empty string when both are null.
    /// </summary>
    public override string ToString() => Url ?? Data ?? string.Empty;
}

public class DocumentContent : ContentBase
{
    public override ContentType Type => ContentType.Document;

    [JsonPropertyName("source")]
    public DocumentSource? Source { get; set; }

    [JsonPropertyName("title")]
    public string? Title { get; set; }
}

public class BashCodeExecutionOutput
{
    [JsonPropertyName("file_id")]
    public string FileId { get; set; } = string.Empty;
}

public class BashCodeExecutionResultContent : ContentBase
{
    public override ContentType Type => ContentType.BashCodeExecutionResult;

    [JsonPropertyName("content")]
    public List<BashCodeExecutionOutput> Content { get; set; } = new();
}

public class BashCodeExecutionToolResultContent : ContentBase
{
    public override ContentType Type => ContentType.BashCodeExecutionToolResult;

    [JsonPropertyName("tool_use_id")]
    public string? ToolUseId { get; set; }

    /// <summary>
    /// A single nested block; its own "type" selects the subclass.
    /// </summary>
    [JsonPropertyName("content")]
    public ContentBase? Content { get; set; }
}

internal sealed class ContentBaseJsonConverter : JsonConverter<ContentBase>
{
    public override ContentBase? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        // A JSON null gives a null block, which ContentListJsonConverter then filters out of
        // lists.
        if (reader.TokenType == JsonTokenType.Null)
        {
            return null;
        }

        // Buffers the whole value, so "type" can be found wherever it stands in the object before
        // the rest is deserialized.
        using var document = JsonDocument.ParseValue(ref reader);
        var root = document.RootElement;
        // A non-object, or an object with no "type", gives null. A "type" that is not a JSON
        // string makes GetString throw InvalidOperationException.
        var type = root.ValueKind == JsonValueKind.Object && root.TryGetProperty("type", out var typeElement)
            ? typeElement.GetString()
            : null;
        var target = type switch
        {
            "text" => typeof(TextContent),
            "thinking" => typeof(ThinkingContent),
            "tool_use" or "server_tool_use" => typeof(ToolUseContent),
            "tool_result" => typeof(ToolResultContent),
            "image" => typeof(ImageContent),
            "document" => typeof(DocumentContent),
            "bash_code_execution_tool_result" => typeof(BashCodeExecutionToolResultContent),
            "bash_code_execution_result" => typeof(BashCodeExecutionResultContent),
            _ => null
        };

        // An unlisted type such as "redacted_thinking" yields a bare ContentBase, and the block's
        // other fields are dropped.
        return target is null ? new ContentBase() : (ContentBase?)root.Deserialize(target, options);
    }

    public override void Write(Utf8JsonWriter writer, ContentBase value, JsonSerializerOptions options)
        => JsonSerializer.Serialize(writer, value, value.GetType(), options);
}

/// <summary>
/// Reads a content list that may also be written as a bare string.
/// </summary>
internal sealed class ContentListJsonConverter : JsonConverter<List<ContentBase>>
{
    public override List<ContentBase> Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        switch (reader.TokenType)
        {
            case JsonTokenType.Null:
                // A null list reads as an empty list, not as null.
                return new List<ContentBase>();
            case JsonTokenType.String:
                // For example, "hi" reads as one TextContent whose Text is "hi".
                return new List<ContentBase> { new TextContent { Text = reader.GetString() } };
            default:
                // Elements are read as nullable, so null entries survive deserialization and are
                // then removed. For example, [null, {"type":"text","text":"a"}] gives a single
                // TextContent.
                return JsonSerializer.Deserialize<List<ContentBase?>>(ref reader, options)?
                    .Where(block => block is not null)
                    .Cast<ContentBase>()
                    .ToList() ?? new List<ContentBase>();
        }
    }

    public override void Write(Utf8JsonWriter writer, List<ContentBase> value, JsonSerializerOptions options)
    {
        writer.WriteStartArray();
        foreach (var block in value)
        {
            // Each element is written by its runtime type, so a mixed list keeps each subclass's
            // own fields.
            JsonSerializer.Serialize(writer, block, block.GetType(), options);
        }

        writer.WriteEndArray();
    }
}
