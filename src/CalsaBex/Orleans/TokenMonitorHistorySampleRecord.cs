/*
 * Orleans-serialized record of one token monitor history sample: when it was observed, its source
 * and status, optional totals and cost, per-period token breakdowns and provider quota windows.
 * Quota source, status and failure reason are kept apart from the sample's own status and failure
 * reason. Nullable numbers let an unknown value differ from zero.
 */
using CalsaBex.Application.Contracts.Dto;
using Orleans;

namespace CalsaBex.Orleans;

[GenerateSerializer]
[Alias("PCode.Orleans.TokenMonitorHistorySampleRecord")]
public sealed class TokenMonitorHistorySampleRecord
{
    [Id(0)]
    public long Id { get; set; }

    [Id(1)]
    public DateTimeOffset ObservedAtUtc { get; set; }

    [Id(2)]
    public TokenMonitorUsageSource Source { get; set; }

    [Id(3)]
    public TokenMonitorUsageStatus Status { get; set; }

    [Id(4)]
    public TokenMonitorFailureReason? FailureReason { get; set; }

    [Id(5)]
    public string? DateKey { get; set; }

    [Id(6)]
    public long? TotalTokens { get; set; }

    [Id(7)]
    public decimal? CostUsd { get; set; }

    /// <summary>
    /// Both lists start empty rather than null.
    /// </summary>
    [Id(8)]
    public List<TokenMonitorHistoryPeriodRecord> Periods { get; set; } = [];

    [Id(9)]
    public List<TokenMonitorHistoryWindowRecord> Windows { get; set; } = [];

    [Id(10)]
    public TokenMonitorQuotaSource? QuotaSource { get; set; }

    [Id(11)]
    public TokenMonitorUsageStatus? QuotaStatus { get; set; }

    [Id(12)]
    public TokenMonitorFailureReason? QuotaFailureReason { get; set; }
}

[GenerateSerializer]
[Alias("PCode.Orleans.TokenMonitorHistoryPeriodRecord")]
public sealed class TokenMonitorHistoryPeriodRecord
{
    [Id(0)]
    public string Period { get; set; } = string.Empty;

    /// <summary>
    /// TotalTokens and CostUsd are non-nullable and read 0 when unset, unlike the nullable counters
    /// below.
    /// </summary>
    [Id(1)]
    public long TotalTokens { get; set; }

    [Id(2)]
    public decimal CostUsd { get; set; }

    [Id(3)]
    public long? CacheReadTokens { get; set; }

    [Id(4)]
    public long? CacheWriteTokens { get; set; }

    [Id(5)]
    public long? OutputTokens { get; set; }

    [Id(6)]
    public long? TimedTokens { get; set; }

    [Id(7)]
    public long? TimedOutputTokens { get; set; }

    [Id(8)]
    public long? TimedDurationMs { get; set; }
}

[GenerateSerializer]
[Alias("PCode.Orleans.TokenMonitorHistoryWindowRecord")]
public sealed class TokenMonitorHistoryWindowRecord
{
    /// <summary>
    /// Provider, ProviderStatus and Kind start as empty strings, while PlanLabel and Label may be
    /// null.
    /// </summary>
    [Id(0)]
    public string Provider { get; set; } = string.Empty;

    [Id(1)]
    public string? PlanLabel { get; set; }

    [Id(2)]
    public string ProviderStatus { get; set; } = string.Empty;

    [Id(3)]
    public string Kind { get; set; } = string.Empty;

    [Id(4)]
    public string? Label { get; set; }

    [Id(5)]
    public int? WindowMinutes { get; set; }

    /// <summary>
    /// Used and remaining percentages are stored separately; nothing in this type derives one from
    /// the other.
    /// </summary>
    [Id(6)]
    public double? UsedPercent { get; set; }

    [Id(7)]
    public double? RemainingPercent { get; set; }

    [Id(8)]
    public DateTimeOffset? ResetsAtUtc { get; set; }

    [Id(9)]
    public DateTimeOffset? SourceUpdatedAtUtc { get; set; }
}
