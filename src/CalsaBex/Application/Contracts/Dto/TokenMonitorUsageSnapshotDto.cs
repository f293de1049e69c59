using System;

namespace CalsaBex.Application.Contracts.Dto;

/// <summary>
/// The latest token usage read. The Quota fields describe the separate limits read; they are null
/// until a quota read has been attempted.
/// </summary>
[GenerateSerializer]
public class TokenMonitorUsageSnapshotDto
{
    [Id(0)] public TokenMonitorUsageStatus Status { get; set; }
    [Id(1)] public TokenMonitorUsageSource Source { get; set; }
    [Id(2)] public TokenMonitorFailureReason? FailureReason { get; set; }
    [Id(3)] public string? DateKey { get; set; }
    [Id(4)] public long TotalTokens { get; set; }
    [Id(5)] public decimal CostUsd { get; set; }
    [Id(6)] public DateTimeOffset? ReadAtUtc { get; set; }
    [Id(7)] public long SnapshotVersion { get; set; }
    [Id(8)] public TokenMonitorLimitsDto? Limits { get; set; }
    [Id(9)] public TokenMonitorPeriodsDto? Periods { get; set; }
    [Id(10)] public TokenMonitorQuotaSource? QuotaSource { get; set; }
    [Id(11)] public TokenMonitorUsageStatus? QuotaStatus { get; set; }
    [Id(12)] public TokenMonitorFailureReason? QuotaFailureReason { get; set; }
    [Id(13)] public DateTimeOffset? QuotaReadAtUtc { get; set; }
}
