namespace CalsaBex.ClaudeHelper.AI;

/// <summary>
/// Defines the AI Provider interface with Claude Code stream-json support.
/// This interface extends IAIProvider to support real-time streaming responses from Claude Code CLI.
/// </summary>
public interface IClaudeStreamProvider : IAIProvider
{
    /// <summary>
    /// Executes Claude Code CLI and streams ClaudeStreamMessage in real-time.
    /// </summary>
    /// <param name="prompt">User input prompt</param>
    /// <param name="context">Provider context containing execution parameters</param>
    /// <param name="cancellationToken">Cancellation token for async operations</param>
    /// <returns>Async enumerable of Claude stream messages</returns>
    IAsyncEnumerable<ClaudeStreamMessage> ExecuteClaudeStreamAsync(
        string prompt,
        ClaudeProviderContext context,
        CancellationToken cancellationToken = default);
}
