using CalsaBex.ClaudeHelper.AI.Models;

namespace CalsaBex.ClaudeHelper.AI;

/// <summary>
/// Represents an AI provider implementation (e.g., Claude, OpenAI, GitHub Copilot).
/// </summary>
public interface IAIProvider
{
    /// <summary>
    /// Gets the unique identifier name of this provider (e.g., "claude-code-cli", "GitHubCopilot").
    /// </summary>
    string Name { get; }

    /// <summary>
    /// Gets whether this provider supports streaming responses.
    /// </summary>
    bool SupportsStreaming { get; }

    /// <summary>
    /// Gets the capabilities and features supported by this provider.
    /// </summary>
    ProviderCapabilities Capabilities { get; }

    /// <summary>
    /// Executes a send message to the AI provider synchronously.
    /// </summary>
    /// <param name="request">The AI request containing conversation history and parameters.</param>
    /// <param name="cancellationToken">Cancellation token for async operations.</param>
    /// <returns>A task that resolves to the AI response containing the generated content.</returns>
    Task<AIResponse> ExecuteAsync(AIRequest request, CancellationToken cancellationToken = default);

    /// <summary>
    /// Executes a streaming send message to the AI provider.
    /// Returns an async enumerable of streaming chunks as they are generated.
    /// </summary>
    /// <param name="request">The AI request containing conversation history and parameters.</param>
    /// <param name="cancellationToken">Cancellation token for async operations.</param>
    /// <returns>An async enumerable of streaming response chunks.</returns>
    /// <exception cref="NotSupportedException">Thrown when this provider does not support streaming.</exception>
    IAsyncEnumerable<AIStreamingChunk> StreamAsync(
        AIRequest request,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Tests the connection to the AI provider without executing actual requests.
    /// Used for health checks and configuration validation.
    /// </summary>
    /// <param name="cancellationToken">Cancellation token for async operations.</param>
    /// <returns>A task that resolves to a test result indicating success or failure.</returns>
    Task<ProviderTestResult> PingAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Executes a send message to the provider and streams responses.
    /// This method automatically handles session management and cleanup.
    /// </summary>
    /// <param name="request">The AI request containing conversation history and parameters.</param>
    /// <param name="embeddedCommandPrompt">Optional embedded command prompt content to append after user message.</param>
    /// <param name="cancellationToken">Cancellation token for async operations.</param>
    /// <returns>An async enumerable of streaming response chunks.</returns>
    IAsyncEnumerable<AIStreamingChunk> SendMessageAsync(
        AIRequest request,
        string? embeddedCommandPrompt = null,
        CancellationToken cancellationToken = default);
}
