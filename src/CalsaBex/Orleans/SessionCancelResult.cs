using Orleans;

namespace CalsaBex.Orleans;

/// <summary>
/// Result of canceling a session on request.
/// Uses [GenerateSerializer] + [Alias] for cross-silo RPC serialization.
/// </summary>
[GenerateSerializer]
[Alias("CalsaBex.Orleans.SessionCancelResult")]
public sealed record SessionCancelResult
{
    /// <summary>
    /// The run that was targeted for cancellation (may be null if no active run).
    /// </summary>
    [Id(0)] public string? RunId { get; init; }

    /// <summary>
    /// Whether the cancellation resulted in a terminal state.
    /// </summary>
    [Id(1)] public bool IsTerminal { get; init; }
}
