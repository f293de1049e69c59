/*
 * Turns ACP prompt responses and session notifications into framework-neutral AIResponse and
 * AIStreamingChunk values. ToAIResponse reads the final text from the Meta "content" property, or
 * failing that from OutputText, Text and the text blocks in turn, and maps the stop reason and
 * token usage. TryConvertToStreamingChunk dispatches on the notification's update type. Hermes
 * updates become tool or text chunks, agent message and thought chunks become content or thinking
 * deltas, and prompt completion becomes a metadata chunk carrying usage. Tool call start and
 * update events become AIToolCallDelta values with summaries, length-limited payloads and a
 * classification from ToolKindClassifier. Every helper is static and keeps no state.
 */
using TallaTia.Libs.Core.Tools;
using CalsaBex.ClaudeHelper.AcpImp;
using ImageContentBlock = CalsaBex.ClaudeHelper.AcpImp.ImageContentBlock;
using TextContentBlock = CalsaBex.ClaudeHelper.AcpImp.TextContentBlock;
using CalsaBex.ClaudeHelper.AI.Models;
using System.Text.Json;

namespace CalsaBex.ClaudeHelper.AI.Mappers;

/// <summary>
/// ACP SDK 响应到第三代模型的映射器
/// 该类将 ACP SDK 的响应类型转换为框架无关的第三代模型
/// </summary>
public class AcpToAIResponseMapper : IAcpToAIResponseMapper
{
    /// <summary>
    /// Summaries are cut at 256 characters with "..." appended. Payload previews are cut at 512
    /// characters with "...". Payload content is cut at 16384 characters with no suffix.
    /// </summary>
    private const int ToolSummaryMaxLength = 256;
    private const int ToolPayloadPreviewMaxLength = 512;
    private const int ToolPayloadContentMaxLength = 16 * 1024;

    /// <summary>
    /// 将 PromptResponse 转换为 AIResponse
    /// </summary>
    /// <param name="promptResponse">ACP SDK 的 PromptResponse</param>
    /// <param name="provider">提供商标识</param>
    /// <returns>第三代模型 AIResponse</returns>
    public AIResponse ToAIResponse(global::CalsaBex.ClaudeHelper.AcpImp.PromptResponse promptResponse, string? provider = "GitHubCopilot")
    {
        if (promptResponse == null)
        {
            throw new ArgumentNullException(nameof(promptResponse));
        }

        // Text in Meta takes precedence. The response's own fields are read only when Meta has no
        // text, as judged by ResponseTextFidelity.HasText.
        var content = ExtractContentFromMeta(promptResponse.Meta);
        if (!ResponseTextFidelity.HasText(content))
        {
            content = ExtractContentFromPromptResponse(promptResponse);
        }

        return new AIResponse
        {
            Content = content,
            FinishReason = MapStopReason(promptResponse.StopReason),
            Provider = provider,
            CompletedAt = DateTimeOffset.UtcNow,
            Usage = ExtractTokenUsage(promptResponse.Meta)
        };
    }

    /// <summary>
    /// 将 SessionNotification 转换为 AIStreamingChunk（如果该通知对应 prompt 内容）
    /// </summary>
    /// <param name="notification">ACP SDK 的 SessionNotification</param>
    /// <param name="chunk">输出参数：转换后的 AIStreamingChunk</param>
    /// <returns>如果成功转换为 chunk 返回 true，否则返回 false</returns>
    public bool TryConvertToStreamingChunk(global::CalsaBex.ClaudeHelper.AcpImp.SessionNotification notification, out AIStreamingChunk? chunk)
    {
        chunk = null;

        if (notification == null)
        {
            return false;
        }

        var update = notification.Update;

        // Hermes updates are handled before the switch, and the result of TryConvertHermesUpdate
        // decides the return value.
        if (update is HermesPromptUpdateSessionUpdate hermesUpdate)
        {
            if (TryConvertHermesUpdate(hermesUpdate, out chunk))
            {
                return true;
            }

            return false;
        }

        switch (update)
        {
            case AgentMessageChunkSessionUpdate agentMessage:
                var content = ExtractContentFromContentBlock(agentMessage.Content);
                // A message chunk without text, such as an image-only block, produces no chunk and
                // returns false.
                if (!ResponseTextFidelity.HasText(content))
                {
                    return false;
                }

                chunk = new AIStreamingChunk
                {
                    Content = content,
                    Type = StreamingChunkType.ContentDelta,
                    IsComplete = false
                };
                return true;

            case AgentThoughtChunkSessionUpdate agentThought:
                var thinkingContent = ExtractContentFromContentBlock(agentThought.Content);
                if (!ResponseTextFidelity.HasText(thinkingContent))
                {
                    return false;
                }

                // Thought text goes into ThinkingContent while Content stays empty.
                chunk = new AIStreamingChunk
                {
                    Content = string.Empty,
                    Type = StreamingChunkType.ThinkingDelta,
                    ThinkingContent = thinkingContent,
                    IsComplete = false
                };
                return true;

            case PromptCompletedSessionUpdate:
                // This is the only chunk this mapper marks IsComplete. Its usage is read from the
                // notification's Meta.
                chunk = new AIStreamingChunk
                {
                    Content = string.Empty,
                    Type = StreamingChunkType.Metadata,
                    IsComplete = true,
                    Usage = ExtractTokenUsage(notification.Meta)
                };
                return true;

            case ToolCallSessionUpdate toolCall:
                chunk = new AIStreamingChunk
                {
                    Content = string.Empty,
                    Type = StreamingChunkType.ToolCallDelta,
                    IsComplete = false,
                    ToolCallDelta = BuildToolCallDelta(toolCall)
                };
                return true;

            case ToolCallUpdateSessionUpdate toolCallUpdate:
                chunk = new AIStreamingChunk
                {
                    Content = string.Empty,
                    Type = StreamingChunkType.ToolCallDelta,
                    IsComplete = false,
                    ToolCallDelta = BuildToolCallDelta(toolCallUpdate)
                };
                return true;

            default:
                break;
        }

        // Any other update type leaves chunk null and returns false.
        return false;
    }

    /// <summary>
    /// 检查通知是否表示 prompt 已完成
    /// </summary>
    /// <param name="notification">ACP SDK 的 SessionNotification</param>
    /// <returns>如果 prompt 已完成返回 true，否则返回 false</returns>
    public bool IsPromptComplete(global::CalsaBex.ClaudeHelper.AcpImp.SessionNotification notification)
    {
        // A null notification or a null update gives false.
        return notification?.Update is PromptCompletedSessionUpdate;
    }

    /// <summary>
    /// 从 Meta 中提取内容字符串
    /// </summary>
    /// <param name="meta">ACP SDK 的 Meta 字段</param>
    /// <returns>提取的内容字符串，如果无法提取则返回空字符串</returns>
    private static string ExtractContentFromMeta(JsonElement? meta)
    {
        // A JSON null in "content" yields an empty string. JsonElement.GetString accepts only a
        // string or null.
        if (meta.HasValue && meta.Value.TryGetProperty("content", out var contentElement))
        {
            return contentElement.GetString() ?? string.Empty;
        }

        return string.Empty;
    }

    /// <summary>
    /// 从 PromptResponse 直接提取内容字符串
    /// </summary>
    /// <param name="promptResponse">ACP SDK 的 PromptResponse</param>
    /// <returns>提取的内容字符串，如果无法提取则返回空字符串</returns>
    private static string ExtractContentFromPromptResponse(global::CalsaBex.ClaudeHelper.AcpImp.PromptResponse promptResponse)
    {
        // Fallback order: OutputText, then Text, then the concatenated text blocks. The first with
        // text per HasText wins.
        var outputText = promptResponse.OutputText;
        if (outputText is not null && ResponseTextFidelity.HasText(outputText))
        {
            return outputText;
        }

        var text = promptResponse.Text;
        if (text is not null && ResponseTextFidelity.HasText(text))
        {
            return text;
        }

        if (promptResponse.Content.Length == 0)
        {
            return string.Empty;
        }

        // Only TextContentBlock entries count. Their texts are joined with no separator, so "Hel"
        // and "lo" give "Hello".
        var parts = promptResponse.Content
            .OfType<TextContentBlock>()
            .Select(block => block.Text)
            .Where(ResponseTextFidelity.HasText)
            .ToArray();

        return parts.Length > 0 ? string.Concat(parts) : string.Empty;
    }

    /// <summary>
    /// 从 Hermes 的顶层 SessionUpdate 载荷中提取 chunk
    /// </summary>
    private static bool TryConvertHermesUpdate(HermesPromptUpdateSessionUpdate hermesUpdate, out AIStreamingChunk? chunk)
    {
        // A tool-like Hermes update gets a name from Name, or from Kind when Name is blank. Its
        // text becomes the result summary, and no arguments are filled in.
        if (IsHermesToolUpdate(hermesUpdate))
        {
            chunk = new AIStreamingChunk
            {
                Content = string.Empty,
                Type = StreamingChunkType.ToolCallDelta,
                IsComplete = false,
                ToolCallDelta = new AIToolCallDelta
                {
                    Id = hermesUpdate.ToolCallId,
                    Name = FirstNonEmpty(hermesUpdate.Name, hermesUpdate.Kind),
                    Status = ResolveHermesToolStatus(hermesUpdate.Status),
                    ResultSummary = BuildSummary(ExtractHermesUpdateText(hermesUpdate)),
                    Timestamp = DateTimeOffset.UtcNow
                }
            };

            return true;
        }

        // Other Hermes updates need text. A "reasoning" kind puts that text into Content as a
        // ThinkingDelta, unlike the ACP thought path, which uses ThinkingContent.
        var content = ExtractHermesUpdateText(hermesUpdate);
        if (!ResponseTextFidelity.HasText(content))
        {
            chunk = null;
            return false;
        }

        chunk = new AIStreamingChunk
        {
            Content = content,
            Type = ResolveHermesChunkType(hermesUpdate.Kind),
            IsComplete = false
        };
        return true;
    }

    /// <summary>
    /// 从 ContentBlock 中提取内容
    /// </summary>
    /// <param name="contentBlock">ACP SDK 的 ContentBlock</param>
    /// <returns>提取的内容字符串，如果无法提取则返回空字符串</returns>
    private static string ExtractContentFromContentBlock(ContentBlock? contentBlock)
    {
        if (contentBlock == null)
        {
            return string.Empty;
        }

        // 处理文本内容块
        if (contentBlock is TextContentBlock textBlock)
        {
            // A text block with null Text counts as empty, so the callers drop it.
            return textBlock.Text ?? string.Empty;
        }

        // 其他类型的内容块（图像、资源等）返回空字符串
        return string.Empty;
    }

    /// <summary>
    /// Precedence: the Text property, then Content read as a JSON string, as an object's "text"
    /// string, or as an array of strings or objects with "text". For example, ["a", {"text":"b"}]
    /// gives "ab". Any other shape gives "".
    /// </summary>
    private static string ExtractHermesUpdateText(HermesPromptUpdateSessionUpdate hermesUpdate)
    {
        if (ResponseTextFidelity.HasText(hermesUpdate.Text))
        {
            return hermesUpdate.Text;
        }

        if (hermesUpdate.Content is not { } content)
        {
            return string.Empty;
        }

        if (content.ValueKind == JsonValueKind.String)
        {
            return content.GetString() ?? string.Empty;
        }

        if (content.ValueKind == JsonValueKind.Object &&
            content.TryGetProperty("text", out var textProperty) &&
            textProperty.ValueKind == JsonValueKind.String)
        {
            return textProperty.GetString() ?? string.Empty;
        }

        if (content.ValueKind == JsonValueKind.Array)
        {
            var parts = content.EnumerateArray()
                .Select(part =>
                {
                    if (part.ValueKind == JsonValueKind.String)
                    {
                        return part.GetString();
                    }

                    return part.TryGetProperty("text", out var partText) && partText.ValueKind == JsonValueKind.String
                        ? partText.GetString()
                        : null;
                })
                .Where(ResponseTextFidelity.HasText)
                .ToArray();

            return parts.Length > 0 ? string.Concat(parts) : string.Empty;
        }

        return string.Empty;
    }

    /// <summary>
    /// For a new tool call, a non-blank Title is both the canonical and the raw name. Otherwise the
    /// kind-derived name fills both. No result or error is known yet, so those summaries are empty.
    /// </summary>
    private static AIToolCallDelta BuildToolCallDelta(ToolCallSessionUpdate toolCall)
    {
        var arguments = NormalizeJsonValue(toolCall.RawInput);
        var canonicalName = ResolveToolName(toolCall.Title, toolCall.Kind, null);
        var rawName = string.IsNullOrWhiteSpace(toolCall.Title) ? canonicalName : toolCall.Title;
        // Classification receives the provider kind name, the raw name and the argument text. Its
        // Kind and Server are copied onto the delta.
        var classification = ToolKindClassifier.Resolve(ResolveProviderKindName(toolCall.Kind), rawName, arguments);

        return new AIToolCallDelta
        {
            Id = toolCall.ToolCallId,
            Name = canonicalName,
            Arguments = arguments,
            Status = ResolveLifecycleStatus(toolCall.Status, AIToolCallLifecycleStatus.Running),
            ArgumentSummary = BuildSummary(arguments),
            ResultSummary = string.Empty,
            ErrorSummary = string.Empty,
            Timestamp = DateTimeOffset.UtcNow,
            Kind = classification.Kind,
            Server = classification.Server,
            RawName = rawName
        };
    }

    private static AIToolCallDelta BuildToolCallDelta(ToolCallUpdateSessionUpdate toolCallUpdate)
    {
        var arguments = NormalizeJsonValue(toolCallUpdate.RawInput);
        // An update with no status is treated as Completed.
        var status = ResolveLifecycleStatus(toolCallUpdate.Status, AIToolCallLifecycleStatus.Completed);
        var rawOutput = NormalizeJsonValue(toolCallUpdate.RawOutput);
        var contentSummary = NormalizeToolCallContent(toolCallUpdate.Content);
        // RawOutput takes precedence over text taken from the content blocks. Whitespace-only
        // values are skipped.
        var resultText = FirstNonEmpty(rawOutput, contentSummary);
        // A Failed status sends the result text to ErrorSummary and ErrorPayload and leaves the
        // result fields empty or null. Any other status does the reverse.
        var isFailure = status == AIToolCallLifecycleStatus.Failed;
        var canonicalName = ResolveToolName(toolCallUpdate.Title, toolCallUpdate.Kind, null);
        var rawName = string.IsNullOrWhiteSpace(toolCallUpdate.Title) ? canonicalName : toolCallUpdate.Title;
        var classification = ToolKindClassifier.Resolve(ResolveProviderKindName(toolCallUpdate.Kind), rawName, arguments);

        return new AIToolCallDelta
        {
            Id = toolCallUpdate.ToolCallId,
            Name = canonicalName,
            Arguments = arguments,
            Status = status,
            ArgumentSummary = BuildSummary(arguments),
            ResultSummary = isFailure ? string.Empty : BuildSummary(resultText),
            ErrorSummary = isFailure ? BuildSummary(resultText) : string.Empty,
            ResultPayload = isFailure ? null : BuildPayload(resultText),
            ErrorPayload = isFailure ? BuildPayload(resultText) : null,
            Timestamp = DateTimeOffset.UtcNow,
            Kind = classification.Kind,
            Server = classification.Server,
            RawName = rawName
        };
    }

    /// <summary>
    /// 映射 StopReason 到 FinishReason
    /// </summary>
    /// <param name="stopReason">ACP SDK 的 StopReason</param>
    /// <returns>第三代模型的 FinishReason</returns>
    private static FinishReason MapStopReason(global::CalsaBex.ClaudeHelper.AcpImp.StopReason stopReason)
    {
        // 根据 StopReason 的值映射到 FinishReason
        // StopReason 在 ACP SDK 中使用下划线格式，需要转换为小写进行比较
        return stopReason.ToString().ToLowerInvariant() switch
        {
            "end_turn" => FinishReason.Stop,
            "max_tokens" => FinishReason.Length,
            "stop_sequence" => FinishReason.Stop,
            "tool_use" => FinishReason.ToolCalls,
            _ => FinishReason.Unknown
        };
    }

    /// <summary>
    /// This is a case-insensitive substring test, so kinds such as "tool_call" and "ToolResult"
    /// both count as tool updates.
    /// </summary>
    private static bool IsHermesToolUpdate(HermesPromptUpdateSessionUpdate hermesUpdate)
    {
        return hermesUpdate.Kind.Contains("tool", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Only an exact, case-insensitive "reasoning" maps to ThinkingDelta. Every other kind,
    /// including null, is ContentDelta.
    /// </summary>
    private static StreamingChunkType ResolveHermesChunkType(string kind)
    {
        return string.Equals(kind, "reasoning", StringComparison.OrdinalIgnoreCase)
            ? StreamingChunkType.ThinkingDelta
            : StreamingChunkType.ContentDelta;
    }

    /// <summary>
    /// "completed"/"success" and "failed"/"error" are matched ignoring case. A null or any other
    /// status means Running.
    /// </summary>
    private static AIToolCallLifecycleStatus ResolveHermesToolStatus(string? status)
    {
        return status?.ToLowerInvariant() switch
        {
            "completed" or "success" => AIToolCallLifecycleStatus.Completed,
            "failed" or "error" => AIToolCallLifecycleStatus.Failed,
            _ => AIToolCallLifecycleStatus.Running
        };
    }

    /// <summary>
    /// Without a "usage" object every count stays at its default. Otherwise each field takes the
    /// first of its alias names that holds an Int32. For example,
    /// {"inputTokens":10,"promptTokens":12} gives PromptTokens 10.
    /// </summary>
    private static TokenUsage ExtractTokenUsage(JsonElement? meta)
    {
        var usage = new TokenUsage();
        if (!meta.HasValue || !meta.Value.TryGetProperty("usage", out var usageElement))
        {
            return usage;
        }

        return usage with
        {
            PromptTokens = ReadInt32(usageElement, "inputTokens", "promptTokens"),
            CachedPromptTokens = ReadInt32(usageElement, "cachedInputTokens", "cacheReadInputTokens", "cachedPromptTokens"),
            CompletionTokens = ReadInt32(usageElement, "outputTokens", "completionTokens"),
            CachedCompletionTokens = ReadInt32(usageElement, "cachedOutputTokens", "cacheReadOutputTokens", "cachedCompletionTokens")
        };
    }

    /// <summary>
    /// A property that is missing, is not a number, or does not fit in Int32 (such as 3.5) is
    /// skipped, and the next alias is tried. If none match, the result is 0.
    /// </summary>
    private static int ReadInt32(JsonElement source, params string[] propertyNames)
    {
        foreach (var propertyName in propertyNames)
        {
            if (source.TryGetProperty(propertyName, out var value) &&
                value.ValueKind == JsonValueKind.Number &&
                value.TryGetInt32(out var intValue))
            {
                return intValue;
            }
        }

        return 0;
    }

    /// <summary>
    /// Pending and InProgress both mean Running. A null status or one not listed uses the caller's
    /// fallback.
    /// </summary>
    private static AIToolCallLifecycleStatus ResolveLifecycleStatus(ToolCallStatus? status, AIToolCallLifecycleStatus fallback)
    {
        return status switch
        {
            ToolCallStatus.Completed => AIToolCallLifecycleStatus.Completed,
            ToolCallStatus.Failed => AIToolCallLifecycleStatus.Failed,
            ToolCallStatus.Pending or ToolCallStatus.InProgress => AIToolCallLifecycleStatus.Running,
            _ => fallback
        };
    }

    /// <summary>
    /// SwitchMode is spelled "switch_mode". Other kinds use their lowercased enum name, and null
    /// stays null for the classifier.
    /// </summary>
    private static string? ResolveProviderKindName(ToolKind? kind)
    {
        if (kind is null)
        {
            return null;
        }

        return kind == ToolKind.SwitchMode
            ? "switch_mode"
            : kind.ToString()!.ToLowerInvariant();
    }

    /// <summary>
    /// Order: a non-blank title, then the kind name mapped as in ResolveProviderKindName, then the
    /// fallback, then "tool_call". Both callers pass a null fallback, so a blank title with no kind
    /// gives "tool_call".
    /// </summary>
    private static string ResolveToolName(string? title, ToolKind? kind, string? fallbackName)
    {
        if (!string.IsNullOrWhiteSpace(title))
        {
            return title;
        }

        if (kind is not null)
        {
            return kind == ToolKind.SwitchMode
                ? "switch_mode"
                : kind.ToString()!.ToLowerInvariant();
        }

        return string.IsNullOrWhiteSpace(fallbackName)
            ? "tool_call"
            : fallbackName;
    }

    /// <summary>
    /// Content entries become their text. Other entry types are serialized as JSON using their
    /// runtime type. Blank results are dropped, and the rest are joined with a blank line. With
    /// nothing left, the result is null.
    /// </summary>
    private static string? NormalizeToolCallContent(ToolCallContent[]? content)
    {
        if (content is null || content.Length == 0)
        {
            return null;
        }

        var parts = content
            .Select(block =>
            {
                if (block is ContentToolCallContent contentBlock)
                {
                    return ExtractContentFromContentBlock(contentBlock.Content);
                }

                return JsonSerializer.Serialize(block, block.GetType());
            })
            .Where(value => !string.IsNullOrWhiteSpace(value))
            .ToArray();

        return parts.Length == 0 ? null : string.Join("\n\n", parts);
    }

    private static string? NormalizeJsonValue(JsonElement? value)
    {
        return value.HasValue ? NormalizeJsonValue(value.Value) : null;
    }

    /// <summary>
    /// Strings come back without quotes. Objects, arrays, numbers and booleans come back as raw
    /// JSON text, so 42 gives "42" and true gives "true". JSON null and undefined give null.
    /// </summary>
    private static string? NormalizeJsonValue(JsonElement value)
    {
        return value.ValueKind switch
        {
            JsonValueKind.Undefined or JsonValueKind.Null => null,
            JsonValueKind.String => value.GetString(),
            JsonValueKind.Object or JsonValueKind.Array => value.GetRawText(),
            _ => value.GetRawText()
        };
    }

    /// <summary>
    /// CRLF is turned into LF before the length is measured. A 300-character text becomes its first
    /// 256 characters plus "...", 259 in all.
    /// </summary>
    private static string BuildSummary(string? text)
    {
        if (string.IsNullOrWhiteSpace(text))
        {
            return string.Empty;
        }

        var normalized = text.Replace("\r\n", "\n");
        return normalized.Length <= ToolSummaryMaxLength
            ? normalized
            : normalized[..ToolSummaryMaxLength] + "...";
    }

    /// <summary>
    /// Example: a 20000-character text gives Content of 16384 characters, a Preview of 512
    /// characters plus "...", IsTruncated true and OriginalLength 20000, all measured after CRLF is
    /// turned into LF.
    /// </summary>
    private static AIToolPayload? BuildPayload(string? text)
    {
        if (string.IsNullOrWhiteSpace(text))
        {
            return null;
        }

        var normalized = text.Replace("\r\n", "\n");
        var isTruncated = normalized.Length > ToolPayloadContentMaxLength;
        return new AIToolPayload
        {
            Content = isTruncated ? normalized[..ToolPayloadContentMaxLength] : normalized,
            Preview = normalized.Length <= ToolPayloadPreviewMaxLength
                ? normalized
                : normalized[..ToolPayloadPreviewMaxLength] + "...",
            IsTruncated = isTruncated,
            OriginalLength = normalized.Length
        };
    }

    /// <summary>
    /// Returns the first value that is not null, empty or whitespace-only, or null when there is
    /// none.
    /// </summary>
    private static string? FirstNonEmpty(params string?[] values)
    {
        foreach (var value in values)
        {
            if (!string.IsNullOrWhiteSpace(value))
            {
                return value;
            }
        }

        return null;
    }
}
