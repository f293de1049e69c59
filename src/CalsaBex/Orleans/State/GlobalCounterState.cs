/*
 * Serializable Orleans grain state that holds running totals: lifecycle counts for projects,
 * sessions and proposals, token usage totals, the last update time, and recent dedupe keys with
 * their timestamps. Ids 13 and 14 are declared out of order. The serializer matches members by Id
 * value, so these numbers must stay fixed.
 */
using System;
using System.Collections.Generic;
using Orleans;

namespace CalsaBex.Orleans.State;

[GenerateSerializer]
[Alias("PCode.Orleans.State.GlobalCounterState")]
public sealed class GlobalCounterState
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

    [Id(14)]
    public long TokenTotal { get; set; }

    /// <summary>
    /// Keys compare ordinally, so keys that differ only in case are separate entries.
    /// </summary>
    [Id(13)]
    public Dictionary<string, DateTime> RecentDedupeKeys { get; set; } = new(StringComparer.Ordinal);
}
