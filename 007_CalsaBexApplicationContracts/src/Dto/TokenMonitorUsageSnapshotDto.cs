using System;
using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class TokenMonitorUsageSnapshotDto
{
    [Id(0)] public string Status { get; set; } = string.Empty;
    [Id(1)] public string Source { get; set; } = string.Empty;
    [Id(2)] public string FailureReason { get; set; } = string.Empty;
    [Id(3)] public string DateKey { get; set; } = string.Empty;
    [Id(4)] public long TotalTokens { get; set; }
    [Id(5)] public string CostUsd { get; set; } = string.Empty;
    [Id(6)] public DateTime? ReadAtUtc { get; set; }
    [Id(7)] public string SnapshotVersion { get; set; } = string.Empty;
    [Id(8)] public List<string> Limits { get; set; } = [];
    [Id(9)] public List<TokenMonitorPeriodDto> Periods { get; set; } = [];
    [Id(10)] public string QuotaSource { get; set; } = string.Empty;
    [Id(11)] public string QuotaStatus { get; set; } = string.Empty;
    [Id(12)] public string QuotaFailureReason { get; set; } = string.Empty;
    [Id(13)] public DateTime? QuotaReadAtUtc { get; set; }
    [Id(14)] public string ProjectId { get; set; } = string.Empty;
    [Id(15)] public string ProjectPath { get; set; } = string.Empty;
    [Id(16)] public bool IsMonoSpecs { get; set; }
    [Id(17)] public DateTime? LastAttemptedRefreshAtUtc { get; set; }
    [Id(18)] public DateTime? LastSuccessfulRefreshAtUtc { get; set; }
    [Id(19)] public string FailureMessage { get; set; } = string.Empty;
    [Id(20)] public string ServedStaleSnapshot { get; set; } = string.Empty;
    [Id(21)] public List<string> Repositories { get; set; } = [];
}
