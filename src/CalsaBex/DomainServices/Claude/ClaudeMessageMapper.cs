/*
 * Converts Claude assistant, user, result and system messages into SessionMessage domain objects.
 * The assistant and user overloads build the message from the provider Uuid, stamp a trimmed
 * parent tool use id, then map each content item by its index into a typed block and drop items
 * that map to null. Debug metadata is parsed once per message from the raw JSON and copied onto
 * each text and thinking block. User content goes through an extra dispatcher that strips image
 * data and wraps tool output in an envelope that may carry lifted inline images. Result messages
 * get a single ResultContentBlock.
 */
using TallaTia.Libs.Core.Tools;
using CalsaBex.ClaudeHelper.Messaging;
using CalsaBex.ClaudeHelper.Types;
using CalsaBex.Models;
using System.Buffers;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace CalsaBex.DomainServices.Claude;

/// <summary>
/// Maps Claude message models to domain SessionMessage models
/// </summary>
public class ClaudeMessageMapper
{
    /// <summary>
    /// Image media types that may be lifted out of a tool result payload into the envelope's image list.
    /// </summary>
    private static readonly HashSet<string> LiftableImageMediaTypes = new(StringComparer.OrdinalIgnoreCase)
    {
        "image/png",
        "image/jpeg",
        "image/gif",
        "image/webp",
        "image/avif",
        "image/bmp"
    };

    private static readonly JsonSerializerOptions ToolResultImagesJsonOptions = new()
    {
        Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping
    };

    /// <summary>
    /// Inline image captured from a tool result source payload.
    /// </summary>
    private sealed record ToolResultImage(string MediaType, string Data);

    /// <summary>
    /// Throws ArgumentException when the message or its Message is null, and Guid.Parse throws on a
    /// malformed Uuid. The Select index becomes each block's Order, so orders keep their source
    /// positions and leave gaps where a block is dropped. For example, content [text, unknown,
    /// tool_use] yields blocks with orders 0 and 2.
    /// </summary>
    public static SessionMessage MapToSessionMessage(
        AssistantMessage assistantMessage,
        SessionId sessionId)
    {
        if (assistantMessage?.Message == null)
        {
            throw new ArgumentException("Assistant message or its Message property cannot be null", nameof(assistantMessage));
        }

        var messageResponse = assistantMessage.Message;

        // Parsed once per message and shared. ApplyDebugMetadata gives every text and thinking
        // block its own copy.
        var debugMetadata = BuildDebugMetadata(
            assistantMessage.RawJson,
            assistantMessage.SessionId);

        var sessionMessage = new SessionMessage(
            Guid.Parse(assistantMessage.Uuid),
            sessionId,
            MessageType.Assistant,
            providerId: "claude",
            model: messageResponse.Model)
        {
            Raw = assistantMessage.RawJson
        };

        // Runs before content mapping. Blank or missing ids leave the message's structured
        // metadata untouched.
        StampParentToolUseId(sessionMessage, assistantMessage.ParentToolUseId);

        if (messageResponse.Content != null)
        {
            var mappedBlocks = messageResponse.Content
                .Select((content, i) => MapContentBlock(content, i, debugMetadata))
                .Where(block => block != null)
                .Cast<MessageContentBlock>()
                .ToList();

            sessionMessage.AddContentBlocks(mappedBlocks);
        }

        return sessionMessage;
    }

    /// <summary>
    /// Dispatcher for user content. Text, tool use, thinking and document items go to the shared
    /// mapper. Image and tool result items take user-specific paths; the tool result path needs the
    /// whole userMessage to reach ToolUseResult. Any other type returns null, and the caller
    /// filters it out.
    /// </summary>
    private static MessageContentBlock? MapContentBlock(
        UserMessage userMessage,
        ContentBase content,
        int order,
        IReadOnlyDictionary<string, object?>? debugMetadata)
    {
        return content.Type switch
        {
            ContentType.Text or ContentType.ToolUse or ContentType.Thinking or ContentType.Document =>
                MapContentBlock(content, order, debugMetadata),
            ContentType.Image => MapUserImageBlock(content as ImageContent, order),
            ContentType.ToolResult => MapToolResultBlock(userMessage, content as ToolResultContent, order),
            _ => null
        };
    }

    /// <summary>
    /// Shared dispatcher. A whitespace-only thinking item returns null and is dropped, while a null
    /// Thinking still reaches MapThinkingBlock, which throws. If Type disagrees with the runtime
    /// class, the 'as' cast yields null and the target mapper throws.
    /// </summary>
    private static MessageContentBlock? MapContentBlock(
        ContentBase content,
        int order,
        IReadOnlyDictionary<string, object?>? debugMetadata)
    {
        return content.Type switch
        {
            ContentType.Text => MapTextBlock(content as TextContent, order, debugMetadata),
            ContentType.Thinking => IsBlankThinking(content as ThinkingContent)
                ? null
                : MapThinkingBlock(content as ThinkingContent, order, debugMetadata),
            ContentType.ToolUse => MapToolUseBlock(content as ToolUseContent, order),
            ContentType.Image => MapImageBlock(content as ImageContent, order),
            ContentType.Document => MapDocumentBlock(content as DocumentContent, order),
            _ => null
        };
    }

    /// <summary>
    /// True when the thinking text is present but consists only of whitespace.
    /// </summary>
    private static bool IsBlankThinking(ThinkingContent? thinkingContent)
    {
        // Returns true for "  \n", false for null (the pattern fails) and false for "x".
        return thinkingContent?.Thinking is { } thinking && string.IsNullOrWhiteSpace(thinking);
    }

    private static TextContentBlock MapTextBlock(
        TextContent? textContent,
        int order,
        IReadOnlyDictionary<string, object?>? debugMetadata)
    {
        // Only null text is rejected; empty text still produces a block.
        if (textContent?.Text == null)
        {
            throw new ArgumentException("TextContent or its Text property cannot be null");
        }

        // Each call generates a new random Id, so mapping the same message twice produces
        // different block ids.
        var block = new TextContentBlock
        {
            Id = Guid.NewGuid().ToString(),
            Order = order,
            Text = textContent.Text,
            Format = TextFormat.Markdown
        };

        ApplyDebugMetadata(block, debugMetadata);
        return block;
    }

    private static ThinkingContentBlock MapThinkingBlock(
        ThinkingContent? thinkingContent,
        int order,
        IReadOnlyDictionary<string, object?>? debugMetadata)
    {
        if (thinkingContent?.Thinking == null)
        {
            throw new ArgumentException("ThinkingContent or its Thinking property cannot be null");
        }

        var block = new ThinkingContentBlock
        {
            Id = Guid.NewGuid().ToString(),
            Order = order,
            Content = thinkingContent.Thinking,
            IsRedacted = false
        };

        ApplyDebugMetadata(block, debugMetadata);
        return block;
    }

    /// <summary>
    /// Missing id and name become empty strings, and missing input becomes "{}". Unlike text and
    /// thinking blocks, this block gets no debug metadata.
    /// </summary>
    private static ToolUseContentBlock MapToolUseBlock(ToolUseContent? toolUse, int order)
    {
        if (toolUse == null)
        {
            throw new ArgumentNullException(nameof(toolUse));
        }

        var block = new ToolUseContentBlock
        {
            Id = Guid.NewGuid().ToString(),
            Order = order,
            ToolId = toolUse.Id ?? string.Empty,
            ToolName = toolUse.Name ?? string.Empty,
            Parameters = toolUse.Input?.ToJsonString() ?? "{}"
        };

        // Classify the canonical tool kind and record it in the block metadata.
        var resolution = ToolKindClassifier.Resolve(
            provider: null,
            toolName: toolUse.Name,
            input: toolUse.Input?.ToJsonString(),
            mcpServerHint: null);

        // Metadata holds only classification keys. toolKind is always present; toolRawName and
        // toolServer are added only when they are non-empty.
        var metadata = new Dictionary<string, object?>
        {
            ["toolKind"] = resolution.Kind
        };
        if (!string.IsNullOrEmpty(toolUse.Name))
        {
            metadata["toolRawName"] = toolUse.Name;
        }
        if (!string.IsNullOrEmpty(resolution.Server))
        {
            metadata["toolServer"] = resolution.Server;
        }

        block.Metadata = metadata;

        return block;
    }

    private static ToolResultContentBlock MapToolResultBlock(
        UserMessage? userMessage,
        ToolResultContent? toolResult,
        int order)
    {
        if (toolResult == null)
        {
            throw new ArgumentNullException(nameof(toolResult));
        }

        // A null IsError counts as success.
        var isError = toolResult.IsError ?? false;

        // Preserve the real tool output as the Result envelope.
        var resultJson = userMessage.ToolUseResult.ToString();
        // An empty result becomes "{}", so the envelope still wraps an object. resultJson is
        // spliced in verbatim and never re-parsed.
        if (string.IsNullOrEmpty(resultJson))
        {
            resultJson = "{}";
        }

        // Lift inline image content from the tool's source payload into a list nested at `ToolResultImages`.
        var images = CollectLiftableToolResultImages(toolResult, resultJson);
        // The envelope is the persisted Result string. ToolUseResult is always present;
        // ToolResultImages appears only when at least one image was lifted.
        var enrichedResult = BuildToolResultEnvelope(resultJson, images);

        return new ToolResultContentBlock
        {
            Id = Guid.NewGuid().ToString(),
            Order = order,
            ToolId = toolResult.ToolUseId ?? string.Empty,
            IsError = isError,
            Result = enrichedResult
        };
    }

    /// <summary>
    /// Walks the tool result content blocks and returns the supported inline images in encounter order.
    /// Payloads that already appear in <paramref name="resultJson"/> are skipped.
    /// </summary>
    private static List<ToolResultImage> CollectLiftableToolResultImages(
        ToolResultContent toolResult,
        string resultJson)
    {
        var images = new List<ToolResultImage>();
        var content = toolResult.Content;

        // A tool result with no content lifts nothing and yields an empty list.
        if (content == null) return images;

        foreach (var imageContent in content.OfType<ImageContent>())
        {
            var source = imageContent.Source;
            // Images without a source, or sourced by anything other than inline base64, are
            // skipped.
            if (source == null) continue;

            // Only inline base64 payloads are lifted.
            if (source.Type != SourceType.Base64) continue;
            if (string.IsNullOrEmpty(source.Data)) continue;
            if (string.IsNullOrEmpty(source.MediaType)) continue;
            // The set compares case-insensitively, so "IMAGE/PNG" passes while "image/svg+xml" is
            // skipped.
            if (!LiftableImageMediaTypes.Contains(source.MediaType)) continue;

            // Skips an image whose base64 text already occurs anywhere in resultJson (ordinal
            // substring match), so the same payload is not stored twice in one envelope.
            if (resultJson.Contains(source.Data, StringComparison.Ordinal)) continue;

            images.Add(new ToolResultImage(source.MediaType, source.Data));
        }

        return images;
    }

    /// <summary>
    /// Compose the persisted tool result envelope. The original ToolUseResult stays untouched; lifted-image
    /// descriptors are nested in a sibling property so consumers that read only ToolUseResult keep working.
    /// </summary>
    private static string BuildToolResultEnvelope(string resultJson, List<ToolResultImage> images)
    {
        // With no images, resultJson {"a":1} becomes {"ToolUseResult":{"a":1}}.
        if (images.Count == 0)
        {
            return $"{{\"ToolUseResult\":{resultJson}}}";
        }

        // No naming policy is set, so the anonymous objects serialize with the PascalCase names
        // MediaType and Data, in encounter order.
        var imagesJson = JsonSerializer.Serialize(
            images.Select(image => new { MediaType = image.MediaType, Data = image.Data }),
            ToolResultImagesJsonOptions);

        // For example, one PNG gives
        // {"ToolUseResult":{...},"ToolResultImages":[{"MediaType":"image/png","Data":"..."}]}.
        return $"{{\"ToolUseResult\":{resultJson},\"ToolResultImages\":{imagesJson}}}";
    }

    /// <summary>
    /// Assistant images keep the base64 Data as Source and the source Url as Detail. A missing Data
    /// or MediaType becomes an empty string.
    /// </summary>
    private static ImageContentBlock MapImageBlock(ImageContent? imageContent, int order)
    {
        if (imageContent?.Source == null)
        {
            throw new ArgumentException("ImageContent or its Source property cannot be null");
        }

        return new ImageContentBlock
        {
            Id = Guid.NewGuid().ToString(),
            Order = order,
            Source = imageContent.Source.Data ?? string.Empty,
            MediaType = imageContent.Source.MediaType ?? string.Empty,
            Detail = imageContent.Source.Url
        };
    }

    /// <summary>
    /// User images store an empty Source, so the block carries only the media type and the URL, not
    /// the payload.
    /// </summary>
    private static ImageContentBlock MapUserImageBlock(ImageContent? imageContent, int order)
    {
        if (imageContent?.Source == null)
        {
            throw new ArgumentException("ImageContent or its Source property cannot be null");
        }

        return new ImageContentBlock
        {
            Id = Guid.NewGuid().ToString(),
            Order = order,
            Source = string.Empty,
            MediaType = imageContent.Source.MediaType ?? string.Empty,
            Detail = imageContent.Source.Url
        };
    }

    private static DocumentContentBlock MapDocumentBlock(DocumentContent? documentContent, int order)
    {
        if (documentContent == null)
        {
            throw new ArgumentNullException(nameof(documentContent));
        }

        var block = new DocumentContentBlock
        {
            Id = Guid.NewGuid().ToString(),
            Order = order,
            Title = documentContent.Title,
            MediaType = documentContent.Source?.MediaType ?? string.Empty
        };

        // Inline Data is preferred. Without it, the Source object's ToString() is stored; with no
        // Source at all, block.Source keeps its default.
        if (documentContent.Source?.Data != null)
        {
            block.Source = documentContent.Source.Data;
        }
        else if (documentContent.Source != null)
        {
            block.Source = documentContent.Source.ToString() ?? string.Empty;
        }

        return block;
    }

    /// <summary>
    /// Maps a Claude UserMessage model to domain SessionMessage model
    /// </summary>
    public static SessionMessage MapToSessionMessage(
        UserMessage userMessage,
        SessionId sessionId)
    {
        // Same flow as the assistant overload, except that null Content is treated as an empty
        // list and blocks are added one at a time in order.
        if (userMessage?.Message == null)
        {
            throw new ArgumentException("UserMessage or its Message property cannot be null");
        }

        var messageResponse = userMessage.Message;

        var debugMetadata = BuildDebugMetadata(
            userMessage.RawJson,
            userMessage.SessionId);

        var sessionMessage = new SessionMessage(
            Guid.Parse(userMessage.Uuid),
            sessionId,
            MessageType.User,
            providerId: "claude",
            model: messageResponse.Model)
        {
            Raw = userMessage.RawJson
        };

        StampParentToolUseId(sessionMessage, userMessage.ParentToolUseId);

        // Index i becomes Order here too, so dropped items leave gaps in the sequence.
        var mappedBlocks = (messageResponse.Content ?? [])
            .Select((content, i) => MapContentBlock(userMessage, content, i, debugMetadata))
            .Where(block => block != null)
            .Cast<MessageContentBlock>()
            .ToList();

        foreach (var block in mappedBlocks)
        {
            sessionMessage.AddContentBlock(block);
        }

        return sessionMessage;
    }

    /// <summary>
    /// Stores the trimmed parent tool use id in the message's structured metadata when present.
    /// </summary>
    private static void StampParentToolUseId(SessionMessage sessionMessage, string? parentToolUseId)
    {
        // Trimming means an id of "  " is treated as missing.
        var normalized = parentToolUseId?.Trim();
        if (string.IsNullOrEmpty(normalized))
        {
            return;
        }

        sessionMessage.SetStructuredMetadata("parentToolUseId", normalized);
    }

    /// <summary>
    /// Copies the debug metadata onto the block when any is present.
    /// </summary>
    private static void ApplyDebugMetadata(
        MessageContentBlock block,
        IReadOnlyDictionary<string, object?>? debugMetadata)
    {
        // A null or empty map leaves the block's Metadata unset.
        if (debugMetadata == null || debugMetadata.Count == 0)
        {
            return;
        }

        // A new dictionary per block, so later edits to one block's metadata do not reach the
        // others.
        block.Metadata = new Dictionary<string, object?>(debugMetadata);
    }

    /// <summary>
    /// Starts from the provider session id argument, then overlays values read from top-level
    /// properties of the raw JSON. Returns null when no key was gathered. For example, argument "a"
    /// with raw {"session_id":" b "} gives sessionId "b". A JSON parse failure keeps whatever was
    /// gathered before it.
    /// </summary>
    private static Dictionary<string, object?>? BuildDebugMetadata(
        string? rawJson,
        string? providerSessionId)
    {
        var metadata = new Dictionary<string, object?>(StringComparer.Ordinal);
        AddMetadataValue(metadata, "sessionId", providerSessionId);

        if (string.IsNullOrWhiteSpace(rawJson))
        {
            return metadata.Count > 0 ? metadata : null;
        }

        try
        {
            using var document = JsonDocument.Parse(rawJson);
            // A non-object root such as an array stops reading, and only the argument-derived
            // session id remains.
            if (document.RootElement.ValueKind != JsonValueKind.Object)
            {
                return metadata.Count > 0 ? metadata : null;
            }

            var root = document.RootElement;
            // Each key takes its value from the first alias that holds a non-blank string. Keys
            // with no such alias keep any value they already had.
            var cessionId = ReadString(root, "cession_id", "cessionId");
            AddMetadataValue(metadata, "cessionId", cessionId);
            AddMetadataValue(metadata, "sessionId", ReadString(root, "session_id", "sessionId", "providerSessionId"));
            AddMetadataValue(metadata, "requestedSessionId", ReadString(root, "requested_session_id", "requestedSessionId"));
            AddMetadataValue(metadata, "bindingKey", ReadString(root, "binding_key", "bindingKey", "session_binding_key", "logical_session_key"));
            AddMetadataValue(metadata, "runtimeFingerprint", ReadString(root, "runtime_fingerprint", "runtimeFingerprint"));
            AddMetadataValue(metadata, "poolFingerprint", ReadString(root, "pool_fingerprint", "poolFingerprint"));
            AddMetadataValue(metadata, "resumeMode", ReadString(root, "resume_mode", "resumeMode"));
            AddMetadataValue(metadata, "eventTimestamp", ReadString(root, "event_timestamp", "eventTimestamp"));
        }
        catch (JsonException)
        {
            // Raw provider payloads are diagnostic data. Mapping should still succeed for valid domain fields.
        }

        return metadata.Count > 0 ? metadata : null;
    }

    /// <summary>
    /// Tries the aliases in order and returns the first string-valued, non-blank value, trimmed.
    /// Non-string values are skipped, so {"session_id":5,"sessionId":"x"} yields "x". Returns null
    /// when no alias matches.
    /// </summary>
    private static string? ReadString(JsonElement root, params string[] propertyNames)
    {
        foreach (var propertyName in propertyNames)
        {
            if (root.TryGetProperty(propertyName, out var property) &&
                property.ValueKind == JsonValueKind.String)
            {
                var value = property.GetString();
                if (!string.IsNullOrWhiteSpace(value))
                {
                    return value.Trim();
                }
            }
        }

        return null;
    }

    private static void AddMetadataValue(
        IDictionary<string, object?> metadata,
        string key,
        string? value)
    {
        // Blank values never overwrite an earlier entry, which is why a raw JSON without
        // session_id keeps the argument's sessionId.
        if (!string.IsNullOrWhiteSpace(value))
        {
            metadata[key] = value.Trim();
        }
    }

    /// <summary>
    /// Maps a Claude ResultMessage model to domain SessionMessage model
    /// </summary>
    public static SessionMessage MapToSessionMessage(
        ResultMessage resultMessage,
        SessionId sessionId,
        bool turnHadAssistantText = false)
    {
        // An empty or null Uuid falls back to a new random Guid; a non-empty malformed one throws
        // in Guid.Parse.
        if (resultMessage == null)
        {
            throw new ArgumentNullException(nameof(resultMessage));
        }

        var sessionMessage = new SessionMessage(
            !string.IsNullOrEmpty(resultMessage.Uuid)
                ? Guid.Parse(resultMessage.Uuid)
                : Guid.NewGuid(),
            sessionId,
            MessageType.Result,
            providerId: "claude",
            model: string.Empty)
        {
            Raw = resultMessage.RawJson,
            IsResultMessage = true
        };

        // The single block always sits at Order 0. Usage is serialized with default JsonSerializer
        // options.
        var resultBlock = new ResultContentBlock
        {
            Id = Guid.NewGuid().ToString(),
            Order = 0,
            Subtype = resultMessage.Subtype,
            DurationMs = resultMessage.DurationMs,
            DurationApiMs = resultMessage.DurationApiMs,
            IsError = resultMessage.IsError,
            NumTurns = resultMessage.NumTurns,
            TotalCostUsd = resultMessage.TotalCostUsd,
            Usage = resultMessage.Usage != null
                ? JsonSerializer.Serialize(resultMessage.Usage)
                : null,
            Result = resultMessage.IsError || !turnHadAssistantText
                ? resultMessage.Result
                : null
        };

        sessionMessage.AddContentBlock(resultBlock);
        return sessionMessage;
    }

    public static SessionMessage? MapToSessionMessage(
        SystemMessage assistantMessage,
        SessionId sessionId)
    {
        // Returns null instead of throwing when the message or its RawJson is null. The returned
        // message has no content blocks, only Raw.
        if (assistantMessage?.RawJson == null)
        {
            return null;
        }

        return new SessionMessage(
            Guid.Parse(assistantMessage.Uuid),
            sessionId,
            MessageType.Result,
            providerId: "claude",
            model: assistantMessage.Model)
        {
            Raw = assistantMessage.RawJson
        };
    }
}
