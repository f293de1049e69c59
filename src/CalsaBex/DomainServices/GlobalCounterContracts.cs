/*
 * Shared contracts for global counters: string metric keys, a snapshot of every counter, and a
 * single mutation request with its result. A mutation names its metric by one of the key strings,
 * and IsSupported checks that name against All. The snapshot carries one long per key plus a
 * last-updated time, and a mutation result reports whether the delta was applied and the value
 * afterward.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Orleans;

namespace CalsaBex.DomainServices;

public static class GlobalCounterMetricKeys
{
    public const string ProjectCreatedCount = "projectCreatedCount";
    public const string SessionCreatedCount = "sessionCreatedCount";
    public const string SessionArchivedCount = "sessionArchivedCount";
    public const string SessionDeletedCount = "sessionDeletedCount";
    public const string ProposalOptimizedCount = "proposalOptimizedCount";
    public const string ProposalGeneratedCount = "proposalGeneratedCount";
    public const string ProposalExecutedCount = "proposalExecutedCount";
    public const string ProposalArchivedCount = "proposalArchivedCount";
    public const string TokenInputTotal = "tokenInputTotal";
    public const string TokenCachedInputTotal = "tokenCachedInputTotal";
    public const string TokenOutputTotal = "tokenOutputTotal";
    public const string TokenCachedOutputTotal = "tokenCachedOutputTotal";
    public const string TokenTotal = "tokenTotal";

    /// <summary>
    /// Holds all thirteen keys declared above, and IsSupported checks only against this list, so a
    /// new key constant must also be added here.
    /// </summary>
    public static readonly IReadOnlyList<string> All =
    [
        ProjectCreatedCount,
        SessionCreatedCount,
        SessionArchivedCount,
        SessionDeletedCount,
        ProposalOptimizedCount,
        ProposalGeneratedCount,
        ProposalExecutedCount,
        ProposalArchivedCount,
        TokenInputTotal,
        TokenCachedInputTotal,
        TokenOutputTotal,
        TokenCachedOutputTotal,
        TokenTotal
    ];

    /// <summary>
    /// Trims before an ordinal, case-sensitive match: " tokenTotal " passes, "TokenTotal" fails,
    /// and null, empty or whitespace-only input returns false.
    /// </summary>
    public static bool IsSupported(string? value)
    {
        return !string.IsNullOrWhiteSpace(value)
            && All.Contains(value.Trim(), StringComparer.Ordinal);
    }
}

[GenerateSerializer]
[Alias("PCode.DomainServices.GlobalCounterSnapshot")]
public sealed class GlobalCounterSnapshot
{
    [Id(0)]
    public long ProjectCreatedCount { get; init; }

    [Id(1)]
    public long SessionCreatedCount { get; init; }

    [Id(2)]
    public long SessionArchivedCount { get; init; }

    [Id(3)]
    public long SessionDeletedCount { get; init; }

    [Id(4)]
    public long ProposalOptimizedCount { get; init; }

    [Id(5)]
    public long ProposalGeneratedCount { get; init; }

    [Id(6)]
    public long ProposalExecutedCount { get; init; }

    [Id(7)]
    public long ProposalArchivedCount { get; init; }

    [Id(8)]
    public long TokenInputTotal { get; init; }

    [Id(9)]
    public long TokenCachedInputTotal { get; init; }

    [Id(10)]
    public long TokenOutputTotal { get; init; }

    [Id(11)]
    public long TokenCachedOutputTotal { get; init; }

    [Id(12)]
    public DateTime? LastUpdatedUtc { get; init; }

    [Id(13)]
    public long TokenTotal { get; init; }
}

[GenerateSerializer]
[Alias("PCode.DomainServices.GlobalCounterMutation")]
public sealed class GlobalCounterMutation
{
    /// <summary>
    /// Expected to be one of the GlobalCounterMetricKeys strings, which IsSupported can check.
    /// </summary>
    [Id(0)]
    public required string Metric { get; init; }

    [Id(1)]
    public long Delta { get; init; }

    /// <summary>
    /// Required on every mutation, so each request must supply its own dedupe string.
    /// </summary>
    [Id(2)]
    public required string DedupeKey { get; init; }

    [Id(3)]
    public DateTime OccurredAtUtc { get; init; }
}

[GenerateSerializer]
[Alias("PCode.DomainServices.GlobalCounterMutationResult")]
public sealed class GlobalCounterMutationResult
{
    [Id(0)]
    public required string Metric { get; init; }

    [Id(1)]
    public long Delta { get; init; }

    /// <summary>
    /// Lets a caller tell whether this delta changed the counter, with CurrentValue reporting the
    /// counter value.
    /// </summary>
    [Id(2)]
    public bool Applied { get; init; }

    [Id(3)]
    public long CurrentValue { get; init; }

    [Id(4)]
    public DateTime? LastUpdatedUtc { get; init; }
}
