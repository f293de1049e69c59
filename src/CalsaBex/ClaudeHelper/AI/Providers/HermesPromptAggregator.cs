/*
 * Turns a Hermes prompt response into final text and token counts. ExtractPromptText takes the
 * first non-blank source in order: OutputText, Text, text content blocks, then a string "content"
 * in Meta. MergeFinalText combines that text with what was streamed while avoiding duplication.
 * ExtractUsage reads token counts from Meta's "usage" object and accepts several alternative
 * property names.
 */
using System.Text;
using System.Text.Json;
using CalsaBex.ClaudeHelper.AcpImp;
using CalsaBex.ClaudeHelper.AI.Models;

namespace CalsaBex.ClaudeHelper.AI.Providers;

/// <summary>
/// Merges Hermes streamed chunks with final prompt-response metadata.
/// </summary>
internal static class HermesPromptAggregator
{
    public static string ExtractPromptText(PromptResponse promptResponse)
    {
        ArgumentNullException.ThrowIfNull(promptResponse);

        if (!string.IsNullOrWhiteSpace(promptResponse.OutputText))
        {
            return promptResponse.OutputText.Trim();
        }

        if (!string.IsNullOrWhiteSpace(promptResponse.Text))
        {
            return promptResponse.Text.Trim();
        }

        // Only text blocks count. Each one is trimmed, blank ones are dropped, and the rest are
        // joined with newlines.
        if (promptResponse.Content.Length > 0)
        {
            var textBlocks = promptResponse.Content
                .OfType<AcpImp.TextContentBlock>()
                .Select(block => block.Text?.Trim())
                .Where(value => !string.IsNullOrWhiteSpace(value))
                .ToArray();

            if (textBlocks.Length > 0)
            {
                return string.Join(Environment.NewLine, textBlocks);
            }
        }

        if (promptResponse.Meta is { } meta &&
            meta.TryGetProperty("content", out var metaContentElement) &&
            metaContentElement.ValueKind == JsonValueKind.String)
        {
            // A "content" value that is not a string falls through to the empty result.
            return metaContentElement.GetString()?.Trim() ?? string.Empty;
        }

        return string.Empty;
    }

    public static string MergeFinalText(string streamedText, string promptResponseText)
    {
        var normalizedStreamed = streamedText.Trim();
        var normalizedFinal = promptResponseText.Trim();

        // If one side is blank, the other is returned. For example, streamed "Hi" with final "  "
        // gives "Hi".
        if (string.IsNullOrWhiteSpace(normalizedFinal))
        {
            return normalizedStreamed;
        }

        if (string.IsNullOrWhiteSpace(normalizedStreamed))
        {
            return normalizedFinal;
        }

        if (string.Equals(normalizedStreamed, normalizedFinal, StringComparison.Ordinal))
        {
            return normalizedFinal;
        }

        // The final text extends the streamed text, so the final text wins; streamed "Hello" with
        // final "Hello world" gives "Hello world".
        if (normalizedFinal.StartsWith(normalizedStreamed, StringComparison.Ordinal))
        {
            return normalizedFinal;
        }

        // The final text is already inside the stream; streamed "Answer: 42." with final "42."
        // keeps the streamed text.
        if (normalizedStreamed.Contains(normalizedFinal, StringComparison.Ordinal))
        {
            return normalizedStreamed;
        }

        // Otherwise the two are unrelated and both are kept, streamed first, separated by a
        // newline.
        return (normalizedStreamed + Environment.NewLine + normalizedFinal).Trim();
    }

    public static TokenUsage ExtractUsage(JsonElement? meta)
    {
        var usage = new TokenUsage();
        if (meta is not { } metaValue || !metaValue.TryGetProperty("usage", out var usageElement))
        {
            return usage;
        }

        // Each count is the first listed name whose value is a number that fits in an int;
        // otherwise it is 0.
        var inputTokens = ReadInt32(usageElement, "inputTokens", "promptTokens");
        var cachedInputTokens = ReadInt32(usageElement, "cachedInputTokens", "cacheReadInputTokens", "cachedPromptTokens");
        var outputTokens = ReadInt32(usageElement, "outputTokens", "completionTokens");
        var cachedOutputTokens = ReadInt32(usageElement, "cachedOutputTokens", "cacheReadOutputTokens", "cachedCompletionTokens");

        // A copy of a fresh TokenUsage is returned, so any fields not set here keep their
        // defaults.
        return usage with
        {
            PromptTokens = inputTokens,
            CachedPromptTokens = cachedInputTokens,
            CompletionTokens = outputTokens,
            CachedCompletionTokens = cachedOutputTokens
        };
    }

    private static int ReadInt32(JsonElement source, params string[] propertyNames)
    {
        foreach (var propertyName in propertyNames)
        {
            // A property that is not a number, or is too large for an int such as 3e9, is skipped
            // and the next name is tried.
            if (source.TryGetProperty(propertyName, out var propertyValue) &&
                propertyValue.ValueKind == JsonValueKind.Number &&
                propertyValue.TryGetInt32(out var value))
            {
                return value;
            }
        }

        return 0;
    }
}
