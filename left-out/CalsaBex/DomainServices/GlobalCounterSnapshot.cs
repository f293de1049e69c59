/*
 * Holds a point-in-time set of counters for projects, sessions, proposals and token usage, which
 * Orleans serializes using each property's numeric Id.
 */
using System;
using Orleans;

namespace CalsaBex.DomainServices;

[GenerateSerializer]
public class GlobalCounterSnapshot
{

    [Id(0)]
    public long ProjectCreatedCount { get; set; }

    [Id(1)]
    public long SessionCreatedCount { get; set; }

    [Id(2)]
    public long SessionArchivedCount { get; set; }

    [Id(3)]
    public long SessionDeletedCount { get; set; }

    [Id(4)]
    public long ProposalOptimizedCount { get; set; }

    [Id(5)]
    public long ProposalGeneratedCount { get; set; }

    [Id(6)]
    public long ProposalExecutedCount { get; set; }

    [Id(7)]
    public long ProposalArchivedCount { get; set; }

    [Id(8)]
    public long TokenInputTotal { get; set; }

    [Id(9)]
    public long TokenCachedInputTotal { get; set; }

    [Id(10)]
    public long TokenOutputTotal { get; set; }

    [Id(11)]
    public long TokenCachedOutputTotal { get; set; }

    [Id(12)]
    public DateTime? LastUpdatedUtc { get; set; }
    /// <summary>
    /// Orleans matches fields by Id rather than by declaration order, so this field takes the next
    /// unused Id and existing Ids must not change.
    /// </summary>
    [Id(13)]
    public long TokenTotal { get; set; }
}
