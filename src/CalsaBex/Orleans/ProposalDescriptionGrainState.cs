/*
 * Persisted grain state for proposal-description optimization. It keeps only the most recent
 * runtime snapshot of a run, including route, status, timestamp and diagnostics. The Id attributes
 * fix each member's serialization slot, so existing numbers must stay unchanged.
 */
using Orleans;
using CalsaBex.Models;

namespace CalsaBex.Orleans;

[GenerateSerializer]
internal sealed class ProposalDescriptionGrainState
{
    [Id(0)] public ProposalDescriptionRuntimeSnapshotState? LastRuntimeSnapshot { get; set; }
}

[GenerateSerializer]
internal sealed class ProposalDescriptionRuntimeSnapshotState
{
    [Id(0)] public string CorrelationId { get; set; } = string.Empty;
    [Id(1)] public string? HeroId { get; set; }
    [Id(2)] public string? HeroName { get; set; }
    [Id(3)] public string? HeroIcon { get; set; }
    [Id(4)] public AIProviderType? ExecutorType { get; set; }
    [Id(5)] public string? SelectionSource { get; set; }
    [Id(6)] public string? StageKey { get; set; }
    [Id(7)] public string? ScriptKey { get; set; }
    [Id(8)] public string OptimizationCessionId { get; set; } = string.Empty;
    /// <summary>
    /// The grain sets "started", "completed", "invalid" or "failed".
    /// </summary>
    [Id(9)] public string Status { get; set; } = "started";
    [Id(10)] public DateTime UpdatedAtUtc { get; set; }
    /// <summary>
    /// Holds diagnostic codes, or an exception type name for failures; empty when none.
    /// </summary>
    [Id(11)] public List<string> Diagnostics { get; set; } = [];
}
