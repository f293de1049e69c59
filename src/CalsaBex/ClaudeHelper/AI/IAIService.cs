using CalsaBex.ClaudeHelper.AI.Models;

namespace CalsaBex.ClaudeHelper.AI;

/// <summary>
/// Unified AI service that provides a high-level interface for executing AI operations.
/// Routes requests to the configured AI provider (e.g., Claude Code CLI) based on user configuration.
/// </summary>
public interface IAIService
{
    /// <summary>
    /// Executes a non-streaming text completion or chat request.
    /// </summary>
    /// <param name="request">The AI request containing conversation history and parameters.</param>
    /// <param name="cancellationToken">Cancellation token for async operations.</param>
    /// <returns>The AI response containing the generated content.</returns>
    Task<AIResponse> ExecuteAsync(AIRequest request, CancellationToken cancellationToken = default);

    /// <summary>
    /// Executes a non-streaming request using the provided provider instance.
    /// Useful for preflight testing with runtime configuration.
    /// </summary>
    /// <param name="request">The AI request containing conversation history and parameters.</param>
    /// <param name="provider">The provider instance to execute the request against.</param>
    /// <param name="cancellationToken">Cancellation token for async operations.</param>
    /// <returns>The AI response containing the generated content.</returns>
    Task<AIResponse> ExecuteAsync(AIRequest request, IAIProvider provider, CancellationToken cancellationToken = default);

    /// <summary>
    /// Executes a streaming chat request, yielding response chunks as they are generated.
    /// </summary>
    /// <param name="request">The AI request containing conversation history and parameters.</param>
    /// <param name="cancellationToken">Cancellation token for async operations.</param>
    /// <returns>An async enumerable of streaming response chunks.</returns>
    /// <exception cref="NotSupportedException">Thrown when the selected provider does not support streaming.</exception>
    IAsyncEnumerable<AIStreamingChunk> StreamAsync(AIRequest request, CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets the capabilities of the currently configured provider.
    /// </summary>
    /// <param name="cancellationToken">Cancellation token for async operations.</param>
    /// <returns>The provider capabilities.</returns>
    Task<ProviderCapabilities> GetCapabilitiesAsync(CancellationToken cancellationToken = default);
}
