using CalsaBex.ClaudeHelper.AcpImp;
using CalsaBex.ClaudeHelper.AI.Models;
using CalsaBex.ClaudeHelper.AI.Providers;

namespace CalsaBex.ClaudeHelper.AI.Mappers;

/// <summary>
/// Maps AIRequest to ACP protocol format (ContentBlock array).
/// </summary>
public interface IAIRequestToAcpMapper
{
    /// <summary>
    /// Converts AIRequest to a simple text prompt.
    /// Concatenates all messages with role prefixes.
    /// </summary>
    /// <param name="request">The AI request to convert.</param>
    /// <returns>A text prompt string suitable for AcpSessionReal.SendPromptAsync.</returns>
    string ToPromptString(AIRequest request);

    /// <summary>
    /// Converts AIRequest to ACP native ContentBlock array.
    /// Preserves multimodal content (text, images, links).
    /// </summary>
    /// <param name="request">The AI request to convert.</param>
    /// <returns>An array of ContentBlock objects for ACP protocol.</returns>
    ContentBlock[] ToContentBlocks(AIRequest request);
}
