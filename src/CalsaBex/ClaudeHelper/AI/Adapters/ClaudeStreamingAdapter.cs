/*
 * Translates messages from a structured Claude message stream into the provider-neutral
 * AIStreamingChunk type. ConvertStreamAsync walks the source stream and hands each message to
 * ConvertToChunk, which picks a shape by the message's runtime type. Results become the final
 * chunk, ConvertAssistantMessage flattens assistant messages, and user, system or unknown messages
 * become empty metadata chunks. No state is kept between messages, so each chunk depends only on
 * its own message.
 */
using System.Runtime.CompilerServices;
using System.Text;
using CalsaBex.ClaudeHelper.AI.Models;
using CalsaBex.ClaudeHelper.Messaging;
using CalsaBex.ClaudeHelper.Types;

namespace CalsaBex.ClaudeHelper.AI.Adapters;

/// <summary>
/// Adapter for converting Claude structured stream messages to unified streaming chunks
/// </summary>
public static class ClaudeStreamingAdapter
{
    /// <summary>
    /// Convert Claude message to AIStreamingChunk
    /// </summary>
    /// <param name="message">Claude structured message</param>
    /// <param name="provider">Provider name</param>
    /// <returns>Unified streaming chunk</returns>
    public static AIStreamingChunk ConvertToChunk(IMessage message, string provider = "ClaudeCodeCli")
    {
        // The discard arm catches any other IMessage type, so a new message kind yields an empty,
        // incomplete Metadata chunk rather than an exception. A ResultMessage always marks
        // completion; when IsError is set its text goes to ErrorMessage instead of Content, with a
        // fixed fallback when Result is null, and usage is reported as zeros.
        return message switch
        {
            ResultMessage result => new AIStreamingChunk
            {
                Content = result.IsError
                    ? string.Empty
                    : AIResultContentSanitizer.SanitizeResultContent(result.Result),
                Type = result.IsError ? StreamingChunkType.Error : StreamingChunkType.Content,
                IsComplete = true,
                ErrorMessage = result.IsError ? result.Result ?? "Claude Code stream failed." : null,
                Usage = new TokenUsage
                {
                    PromptTokens = 0, // Structured messages don't expose usage info
                    CompletionTokens = 0,
                    CachedCompletionTokens = 0
                }
            },
            AssistantMessage assistantMessage => ConvertAssistantMessage(assistantMessage, provider),
            UserMessage => new AIStreamingChunk
            {
                Content = string.Empty,
                Type = StreamingChunkType.Metadata,
                IsComplete = false
            },
            SystemMessage => new AIStreamingChunk
            {
                Content = string.Empty,
                Type = StreamingChunkType.Metadata,
                IsComplete = false
            },
            _ => new AIStreamingChunk
            {
                Content = string.Empty,
                Type = StreamingChunkType.Metadata,
                IsComplete = false
            }
        };
    }

    /// <summary>
    /// Convert assistant message to chunk
    /// </summary>
    private static AIStreamingChunk ConvertAssistantMessage(AssistantMessage assistantMessage, string provider)
    {
        // Text blocks are joined with no separator, so blocks "Hel" and "lo" give Content "Hello";
        // block types other than text and tool use are skipped.
        var contentBuilder = new StringBuilder();
        var toolCallDeltas = new List<AIToolCallDelta>();

        if (assistantMessage.Message?.Content != null)
        {
            foreach (var contentBlock in assistantMessage.Message.Content)
            {
                if (contentBlock is TextContent textContent)
                {
                    contentBuilder.Append(textContent.Text);
                }
                else if (contentBlock is ToolUseContent toolUse)
                {
                    // A null Input leaves Arguments null.
                    toolCallDeltas.Add(new AIToolCallDelta
                    {
                        Id = toolUse.Id,
                        Name = toolUse.Name,
                        Arguments = toolUse.Input?.ToString()
                    });
                }
            }
        }

        // A null Message yields an empty, incomplete chunk. Any non-empty StopReason marks the end
        // of the assistant turn, and usage is attached only then and only when the message carries
        // it.
        var isComplete = !string.IsNullOrEmpty(assistantMessage.Message?.StopReason);

        // Type becomes ToolCall whenever any tool use was found, even alongside text, and only the
        // first tool call goes on ToolCallDelta; text "Hi" plus two tool uses gives Content "Hi",
        // Type ToolCall and the first tool's delta.
        return new AIStreamingChunk
        {
            Content = contentBuilder.ToString(),
            Type = toolCallDeltas.Count > 0 ? StreamingChunkType.ToolCall : StreamingChunkType.Content,
            IsComplete = isComplete,
            Usage = isComplete && assistantMessage.Message?.Usage != null ? new TokenUsage
            {
                PromptTokens = assistantMessage.Message?.Usage?.InputTokens ?? 0,
                CachedPromptTokens = assistantMessage.Message?.Usage?.CacheReadInputTokens ?? 0,
                CompletionTokens = assistantMessage.Message?.Usage?.OutputTokens ?? 0,
                CachedCompletionTokens = 0
            } : null,
            ToolCallDelta = toolCallDeltas.FirstOrDefault()
        };
    }

    /// <summary>
    /// Convert message stream to AIStreamingChunk stream
    /// </summary>
    public static async IAsyncEnumerable<AIStreamingChunk> ConvertStreamAsync(
        IAsyncEnumerable<IMessage> messages,
        string provider = "ClaudeCodeCli",
        [EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        // Each source message yields exactly one chunk in the same order; EnumeratorCancellation
        // merges this token with any token given when the result is enumerated.
        await foreach (var message in messages.WithCancellation(cancellationToken))
        {
            yield return ConvertToChunk(message, provider);
        }
    }
}
