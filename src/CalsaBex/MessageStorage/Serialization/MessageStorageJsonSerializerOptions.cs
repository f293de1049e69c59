/*
 * Builds one shared set of System.Text.Json options for message storage, starting from the web
 * defaults (camelCase property names) and adding converters for session IDs and for content blocks
 * whose concrete type varies. The content block converter reads a type field first. It then calls
 * back into the same Default options to read or write the concrete block class. Each converter
 * handles only its exact declared type, so those nested calls on derived classes use the normal
 * object logic and do not re-enter the converter.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using CalsaBex.Models;

namespace CalsaBex.MessageStorage.Serialization;

/// <summary>
/// 消息存储使用的 JSON 序列化选项。
/// 基于 Web 默认值，忽略属性大小写，并注册会话 ID 与消息内容块转换器。
/// </summary>
internal static class MessageStorageJsonSerializerOptions
{
    /// <summary>
    /// 默认序列化选项。
    /// </summary>
    public static JsonSerializerOptions Default { get; } = Create();

    private static JsonSerializerOptions Create()
    {
        return new JsonSerializerOptions(JsonSerializerDefaults.Web)
        {
            PropertyNameCaseInsensitive = true,
            Converters =
            {
                new SessionIdJsonConverter(),
                new MessageContentBlockJsonConverter()
            }
        };
    }

    /// <summary>
    /// 会话 ID 与字符串之间的转换器。
    /// </summary>
    private sealed class SessionIdJsonConverter : JsonConverter<SessionId>
    {
        public override SessionId Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            // GetString returns null for a JSON null token, which is rejected below together with
            // empty and whitespace-only strings.
            var value = reader.GetString();
            if (string.IsNullOrWhiteSpace(value))
            {
                throw new JsonException("SessionId value is required.");
            }

            return SessionId.From(value);
        }

        public override void Write(Utf8JsonWriter writer, SessionId value, JsonSerializerOptions options)
        {
            writer.WriteStringValue(value.Value);
        }
    }

    /// <summary>
    /// 按 type 判别字段读写具体消息内容块的转换器。
    /// </summary>
    private sealed class MessageContentBlockJsonConverter : JsonConverter<MessageContentBlock>
    {
        public override MessageContentBlock Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            // ParseValue consumes the whole object from the reader and leaves it positioned after
            // the value, as a converter must; the document is disposed when Read returns.
            using var document = JsonDocument.ParseValue(ref reader);
            var root = document.RootElement;
            if (!root.TryGetProperty("type", out var typeElement))
            {
                throw new JsonException("Message content block type discriminator is required.");
            }

            var blockType = ReadBlockType(typeElement);
            // The raw object text, type field included, is deserialized again as the concrete
            // class, so every block is parsed twice.
            var json = root.GetRawText();
            // A number that is not a defined enum value reaches the default arm and raises
            // NotSupportedException rather than JsonException.
            MessageContentBlock? block = blockType switch
            {
                ContentBlockType.Text => JsonSerializer.Deserialize<TextContentBlock>(json, Default),
                ContentBlockType.Thinking => JsonSerializer.Deserialize<ThinkingContentBlock>(json, Default),
                ContentBlockType.ToolUse => JsonSerializer.Deserialize<ToolUseContentBlock>(json, Default),
                ContentBlockType.ToolResult => JsonSerializer.Deserialize<ToolResultContentBlock>(json, Default),
                ContentBlockType.Image => JsonSerializer.Deserialize<ImageContentBlock>(json, Default),
                ContentBlockType.Document => JsonSerializer.Deserialize<DocumentContentBlock>(json, Default),
                ContentBlockType.CodeExecution => JsonSerializer.Deserialize<CodeExecutionBlock>(json, Default),
                ContentBlockType.Result => JsonSerializer.Deserialize<ResultContentBlock>(json, Default),
                _ => throw new NotSupportedException($"Unsupported content block type '{blockType}'.")
            };

            return block ?? throw new JsonException($"Failed to deserialize content block '{blockType}'.");
        }

        public override void Write(Utf8JsonWriter writer, MessageContentBlock value, JsonSerializerOptions options)
        {
            // Serializing by runtime type writes the derived block's own properties; with the
            // declared base type only base members would be written.
            JsonSerializer.Serialize(writer, value, value.GetType(), Default);
        }

        /// <summary>
        /// 解析判别字段，支持枚举名称（忽略大小写）或数值。
        /// </summary>
        private static ContentBlockType ReadBlockType(JsonElement typeElement)
        {
            switch (typeElement.ValueKind)
            {
                case JsonValueKind.String:
                    // With ignoreCase set to true, "text", "Text" and "TEXT" all map to
                    // ContentBlockType.Text; Enum.TryParse also accepts digit strings, including
                    // undefined values.
                    if (Enum.TryParse<ContentBlockType>(typeElement.GetString(), true, out var parsed))
                    {
                        return parsed;
                    }
                    break;
                case JsonValueKind.Number:
                    // The integer is cast without a range check, so an undefined value passes here
                    // and is rejected by the switch in Read; a non-integer number makes GetInt32
                    // throw.
                    return (ContentBlockType)typeElement.GetInt32();
            }

            // Reached for null, boolean, object and array values and for names that do not parse.
            throw new JsonException("Unsupported message content block discriminator.");
        }
    }
}
