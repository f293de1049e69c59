namespace CalsaBex.ClaudeHelper.AI.Models;

/// <summary>
/// Current recovery state exposed by an automatic retry chunk.
/// </summary>
public enum AIRetryState
{
    /// <summary>
    /// Retrying is 0, so a default-initialized state reads as Retrying.
    /// </summary>
    Retrying = 0,
    Recovered = 1,
    Exhausted = 2
}
