/*
 * Source, Status and FailureReason describe the usage read, while QuotaSource, QuotaStatus and
 * QuotaFailureReason describe the separate quota read, and the period and window lists hold the
 * detailed figures.
 */
namespace CalsaBex.Application.Contracts.Dto;

/// <summary>
/// One stored token monitor reading, as the statistics history page returns it.
/// </summary>
public class TokenMonitorHistorySampleDto
{
    public DateTimeOffset ObservedAtUtc { get; set; }
    public TokenMonitorUsageSource Source { get; set; }
    public TokenMonitorUsageStatus Status { get; set; }
    public TokenMonitorFailureReason? FailureReason { get; set; }
    public string? DateKey { get; set; }
    /// <summary>
    /// Nullable here, unlike TotalTokens and CostUsd in the usage snapshot, so a sample may hold no
    /// total at all.
    /// </summary>
    public long? TotalTokens { get; set; }
    public decimal? CostUsd { get; set; }
    public List<TokenMonitorHistoryPeriodDto> Periods { get; set; } = [];
    public List<TokenMonitorHistoryWindowDto> Windows { get; set; } = [];
    public TokenMonitorQuotaSource? QuotaSource { get; set; }
    public TokenMonitorUsageStatus? QuotaStatus { get; set; }
    public TokenMonitorFailureReason? QuotaFailureReason { get; set; }
}
