using CalsaBex.ClaudeHelper.AI.Models;
using CalsaBex.ClaudeHelper.Messaging;
using CalsaBex.ClaudeHelper.Types;

namespace CalsaBex.ClaudeHelper.AI.Mappers;

/// <summary>
/// Maps Claude SDK responses to AIResponse
/// </summary>
public static class ClaudeResponseMapper
{
    /// <summary>
    /// Maps ResultMessage to AIResponse (primary format from Claude SDK)
    /// </summary>
    /// <param name="resultMessage">Claude result message</param>
    /// <param name="provider">Provider name</param>
    /// <returns>AI response</returns>
    public static AIResponse MapToAIResponse(ResultMessage resultMessage, string provider = "ClaudeCodeCli")
    {
        // A ResultMessage carries no usage or model, so token counts are zero and the model is
        // empty.
        return new AIResponse
        {
            Content = AIResultContentSanitizer.SanitizeResultContent(resultMessage.Result),
            ToolCalls =  [],
            Usage = new TokenUsage
            {
                PromptTokens = 0,
                CompletionTokens = 0,
                CachedCompletionTokens = 0
            },
            FinishReason = resultMessage.IsError ? FinishReason.Error : FinishReason.Stop,
            Provider = provider,
            Model = string.Empty
        };
    }

    /// <summary>
    /// Maps AssistantMessage to AIResponse (alternative format)
    /// </summary>
    /// <param name="assistantMessage">Assistant message from Claude SDK</param>
    /// <param name="provider">Provider name</param>
    /// <returns>AI response</returns>
    public static AIResponse MapToAIResponse(AssistantMessage assistantMessage, string provider = "ClaudeCodeCli")
    {
        // Extract text content
        var content = new System.Text.StringBuilder();
        var toolCalls = new List<AIToolCall>();

        if (assistantMessage.Message?.Content != null)
        {
            foreach (var messageContent in assistantMessage.Message.Content)
            {
                switch (messageContent)
                {
                    case TextContent text:
                        // Text blocks are joined with no separator, in the order they arrive.
                        content.Append(text.Text);
                        break;
                    // Content blocks of any other type are skipped.
                    case ToolUseContent toolUse:
                        toolCalls.Add(new AIToolCall
                        {
                            Id = toolUse.Id ?? string.Empty,
                            Name = toolUse.Name ?? string.Empty,
                            Arguments = toolUse.Input?.ToString()
                        });
                        break;
                }
            }
        }

        // Extract usage statistics
        var usage = assistantMessage.Message?.Usage;

        return new AIResponse
        {
            Content = content.ToString(),
            ToolCalls = toolCalls,
            Usage = new TokenUsage
            {
                PromptTokens = usage?.InputTokens ?? 0,
                CachedPromptTokens = usage?.CacheReadInputTokens ?? 0,
                CompletionTokens = usage?.OutputTokens ?? 0,
                CachedCompletionTokens = 0
            },
            FinishReason = MapFinishReason(assistantMessage.Message?.StopReason),
            Provider = provider,
            Model = assistantMessage.Message?.Model ?? string.Empty
        };
    }

    /// <summary>
    /// Maps the finish reason string from Claude to FinishReason enum
    /// </summary>
    /// <param name="stopReason">Stop reason from Claude</param>
    /// <returns>FinishReason enum value</returns>
    private static FinishReason MapFinishReason(string? stopReason) =>
        stopReason?.ToLowerInvariant() switch
        {
            "end_turn" or "stop_sequence" => FinishReason.Stop,
            "max_tokens" => FinishReason.Length,
            "tool_use" => FinishReason.ToolCalls,
            _ => FinishReason.Unknown
        };
}
