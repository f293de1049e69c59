/*
 * Immutable Orleans-serialized continuation state carried by PendingMessage.Continuation. The
 * Alias and Id attributes fix its wire type name and field numbers, so renumbering an Id breaks
 * reading already-serialized values.
 */
using System;
using Microsoft.Extensions.Options;
using Orleans;
using CalsaBex.Models;

namespace CalsaBex.Orleans.Models;

[GenerateSerializer]
[Alias("PCode.Orleans.HeroContinuation")]
public sealed record HeroContinuation
{
    /// <summary>
    /// HeroId and both agent names are required, so every construction must set them.
    /// </summary>
    [Id(0)]
    public required string HeroId { get; init; }

    [Id(1)]
    public AIProviderType ExecutorType { get; init; }

    [Id(2)]
    public CessionId CessionId { get; init; }

    [Id(3)]
    public CessionId PreviousCessionId { get; init; }

    [Id(4)]
    public ProposalStageExecutorKey? StageKey { get; init; }

    [Id(5)]
    public SessionStatus SettledStatus { get; init; }

    [Id(6)]
    public Guid HistoryMessageId { get; init; }

    [Id(7)]
    public required string PreviousAgentName { get; init; }

    [Id(8)]
    public required string NewAgentName { get; init; }
}
