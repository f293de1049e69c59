/*
 * Orleans-serializable state for a proposal-description grain, whose stored state holds a single
 * nullable reference to the last runtime snapshot.
 */
using System;
using System.Collections.Generic;
using Orleans;
using CalsaBex.Models;

namespace CalsaBex.Orleans;

[GenerateSerializer]
public class ProposalDescriptionRuntimeSnapshotState
{
    /// <summary>
    /// Orleans matches serialized members by these Id numbers rather than names, so renumbering
    /// breaks reading previously serialized data.
    /// </summary>
    [Id(0)]
    public string? CorrelationId { get; set; }

    [Id(1)]
    public string? HeroId { get; set; }

    [Id(2)]
    public string? HeroName { get; set; }

    [Id(3)]
    public string? HeroIcon { get; set; }

    [Id(4)]
    public AIProviderType? ExecutorType { get; set; }

    [Id(5)]
    public string? SelectionSource { get; set; }

    [Id(6)]
    public string? StageKey { get; set; }

    [Id(7)]
    public string? ScriptKey { get; set; }

    [Id(8)]
    public string? OptimizationCessionId { get; set; }

    [Id(9)]
    public string? Status { get; set; }

    [Id(10)]
    public DateTime? UpdatedAtUtc { get; set; }

    /// <summary>
    /// Starts as an empty list, so a new snapshot never has null diagnostics.
    /// </summary>
    [Id(11)]
    public List<string> Diagnostics { get; set; } = [];
}

[GenerateSerializer]
public class ProposalDescriptionGrainState
{
    /// <summary>
    /// Starts null, so readers must handle the no-snapshot case.
    /// </summary>
    [Id(0)]
    public ProposalDescriptionRuntimeSnapshotState? LastRuntimeSnapshot { get; set; }
}
