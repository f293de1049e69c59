using CalsaBex.ClaudeHelper.AcpImp;
using CalsaBex.ClaudeHelper.AI.Models;
using CalsaBex.ClaudeHelper.AI.Providers;

namespace CalsaBex.ClaudeHelper.AI.Mappers;

/// <summary>
/// Maps ACP protocol responses to AIResponse format.
/// </summary>
public interface IAcpToAIResponseMapper
{
    /// <summary>
    /// Converts ACP PromptResponse to AIResponse.
    /// </summary>
    /// <param name="promptResponse">The ACP prompt response.</param>
    /// <param name="provider">Optional provider name.</param>
    /// <returns>An AIResponse.</returns>
    AIResponse ToAIResponse(PromptResponse promptResponse, string provider = "GitHubCopilot");

    /// <summary>
    /// Converts ACP SessionNotification to AIStreamingChunk.
    /// </summary>
    /// <param name="notification">The session notification.</param>
    /// <param name="chunk">The output chunk if conversion successful.</param>
    /// <returns>True if conversion successful, false if notification is not text-related.</returns>
    bool TryConvertToStreamingChunk(SessionNotification notification, out AIStreamingChunk? chunk);

    /// <summary>
    /// Checks if the session notification indicates prompt completion.
    /// </summary>
    /// <param name="notification">The session notification.</param>
    /// <returns>True if prompt is complete.</returns>
    bool IsPromptComplete(SessionNotification notification);
}
