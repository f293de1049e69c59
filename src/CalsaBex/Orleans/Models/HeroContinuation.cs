/*
 * Carries a hero's current and previous cession ids, executor type, optional stage key, settled
 * status, history message id and agent names as an immutable, Orleans-serializable record.
 */
using Orleans;
using CalsaBex.Models;

namespace CalsaBex.Orleans.Models;

/// <summary>
/// Hero active continuation projection.
/// </summary>
[GenerateSerializer]
public record HeroContinuation
{
    /// <summary>
    /// Defaults to an empty string, not null, when unset.
    /// </summary>
    [Id(0)] public string HeroId { get; init; } = string.Empty;
    [Id(1)] public AIProviderType ExecutorType { get; init; }
    [Id(2)] public CessionId CessionId { get; init; }
    [Id(3)] public CessionId PreviousCessionId { get; init; }
    [Id(4)] public ProposalStageExecutorKey? StageKey { get; init; }
    /// <summary>
    /// Defaults to Completed when not set at creation.
    /// </summary>
    [Id(5)] public SessionStatus SettledStatus { get; init; } = SessionStatus.Completed;
    [Id(6)] public Guid HistoryMessageId { get; init; }
    [Id(7)] public string? PreviousAgentName { get; init; }
    [Id(8)] public string? NewAgentName { get; init; }
}
