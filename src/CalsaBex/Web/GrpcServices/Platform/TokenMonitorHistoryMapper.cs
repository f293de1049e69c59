using CalsaBex.Application.Contracts.Dto;
using CalsaBex.Application.Services;
using CalsaBex.Orleans;

namespace CalsaBex.Web.GrpcServices.Platform;

/// <summary>
/// Turns the token monitor history store's records into the DTOs the statistics service returns.
/// </summary>
internal static class TokenMonitorHistoryMapper
{
    public static TokenMonitorHistorySampleDto ToDto(TokenMonitorHistorySampleRecord sample) => new()
    {
        ObservedAtUtc = sample.ObservedAtUtc,
        Source = sample.Source,
        Status = sample.Status,
        FailureReason = sample.FailureReason,
        DateKey = sample.DateKey,
        TotalTokens = sample.TotalTokens,
        CostUsd = sample.CostUsd,
        Periods = sample.Periods.Select(period => new TokenMonitorHistoryPeriodDto
        {
            Period = period.Period,
            TotalTokens = period.TotalTokens,
            CostUsd = period.CostUsd,
            CacheReadTokens = period.CacheReadTokens,
            CacheWriteTokens = period.CacheWriteTokens,
            OutputTokens = period.OutputTokens,
            TimedTokens = period.TimedTokens,
            TimedOutputTokens = period.TimedOutputTokens,
            TimedDurationMs = period.TimedDurationMs,
        }).ToList(),
        Windows = sample.Windows.Select(window => new TokenMonitorHistoryWindowDto
        {
            Provider = window.Provider,
            PlanLabel = window.PlanLabel,
            ProviderStatus = window.ProviderStatus,
            Kind = window.Kind,
            Label = window.Label,
            WindowMinutes = window.WindowMinutes,
            UsedPercent = window.UsedPercent,
            RemainingPercent = window.RemainingPercent,
            ResetsAtUtc = window.ResetsAtUtc,
            SourceUpdatedAtUtc = window.SourceUpdatedAtUtc,
        }).ToList(),
        QuotaSource = sample.QuotaSource,
        QuotaStatus = sample.QuotaStatus,
        QuotaFailureReason = sample.QuotaFailureReason,
    };

    public static TokenMonitorHourlyUsageDto ToDto(TokenMonitorHourlyContribution hour) => new()
    {
        HourStartUtc = hour.HourStartUtc,
        UtcOffsetMinutes = hour.UtcOffsetMinutes,
        Tokens = hour.Tokens,
        CostUsd = hour.CostUsd,
        OutputTokens = hour.OutputTokens,
        CacheReadTokens = hour.CacheReadTokens,
        CacheWriteTokens = hour.CacheWriteTokens,
        ObservedSeconds = hour.ObservedSeconds,
        Estimated = hour.Estimated,
    };
}
