/*
 * Converts a token monitor usage snapshot into the shape sent over SignalR. Enums become their
 * names, DateTimeOffset values become UTC DateTime, and each nested part is copied by its own
 * helper: ToUpdatedDto calls ToLimits and ToPeriods, which call the provider, window, reset-credit
 * and period mappers. A nested part that is null stays null and is not filled with defaults.
 */
using System;
using System.Linq;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.Models;

namespace CalsaBex.SignalR;

public static class TokenMonitorSnapshotMapper
{
    /// <summary>
    /// Target is always the constant "tokenmonitor". Optional enums and timestamps go through ?. so
    /// a missing value stays null instead of throwing.
    /// </summary>
    public static TokenMonitorUsageUpdatedDto ToUpdatedDto(TokenMonitorUsageSnapshotDto snapshot)
    {
        // Only the root is checked here. A null snapshot throws ArgumentNullException before any
        // mapping starts.
        ArgumentNullException.ThrowIfNull(snapshot);

        // UtcDateTime shifts by the offset, so a ReadAtUtc of 12:00 at +02:00 becomes 10:00 with
        // Kind Utc. Enum ToString yields the member name.
        return new TokenMonitorUsageUpdatedDto
        {
            Target = "tokenmonitor",
            Status = snapshot.Status.ToString(),
            Source = snapshot.Source.ToString(),
            FailureReason = snapshot.FailureReason?.ToString(),
            DateKey = snapshot.DateKey,
            TotalTokens = snapshot.TotalTokens,
            CostUsd = snapshot.CostUsd,
            ReadAtUtc = snapshot.ReadAtUtc?.UtcDateTime,
            SnapshotVersion = snapshot.SnapshotVersion,
            Limits = ToLimits(snapshot.Limits),
            Periods = ToPeriods(snapshot.Periods),
            QuotaSource = snapshot.QuotaSource?.ToString(),
            QuotaStatus = snapshot.QuotaStatus?.ToString(),
            QuotaFailureReason = snapshot.QuotaFailureReason?.ToString(),
            QuotaReadAtUtc = snapshot.QuotaReadAtUtc?.UtcDateTime
        };
    }

    /// <summary>
    /// Public so limits can be mapped without a full snapshot. A null input returns null.
    /// </summary>
    public static TokenMonitorLimitsSignalRDto? ToLimits(TokenMonitorLimitsDto? limits)
    {
        if (limits is null)
        {
            return null;
        }

        // Providers is projected through ToProvider into a new list, so the result shares no list
        // with the input.
        return new TokenMonitorLimitsSignalRDto
        {
            UpdatedAtUtc = limits.UpdatedAtUtc?.UtcDateTime,
            RefreshMs = limits.RefreshMs,
            Providers = limits.Providers.Select(ToProvider).ToList()
        };
    }

    /// <summary>
    /// Public like ToLimits. A null input returns null.
    /// </summary>
    public static TokenMonitorPeriodsSignalRDto? ToPeriods(TokenMonitorPeriodsDto? periods)
    {
        if (periods is null)
        {
            return null;
        }

        // Today, Month and AllTime are mapped on their own, so any one of them may be null while
        // the others are filled.
        return new TokenMonitorPeriodsSignalRDto
        {
            Today = ToPeriod(periods.Today),
            Month = ToPeriod(periods.Month),
            AllTime = ToPeriod(periods.AllTime)
        };
    }

    /// <summary>
    /// Scalar fields are copied as they are. Only the timestamp, the windows list and the reset
    /// credits are converted.
    /// </summary>
    private static TokenMonitorLimitProviderSignalRDto ToProvider(TokenMonitorLimitProviderDto provider)
    {
        return new TokenMonitorLimitProviderSignalRDto
        {
            Provider = provider.Provider,
            Status = provider.Status,
            PlanLabel = provider.PlanLabel,
            UpdatedAtUtc = provider.UpdatedAtUtc?.UtcDateTime,
            Windows = provider.Windows.Select(ToWindow).ToList(),
            BalanceUsd = provider.BalanceUsd,
            ResetCredits = ToResetCredits(provider.ResetCredits)
        };
    }

    /// <summary>
    /// Numbers and labels pass through unchanged. ResetsAtUtc is the only value converted, and it
    /// becomes UTC.
    /// </summary>
    private static TokenMonitorLimitWindowSignalRDto ToWindow(TokenMonitorLimitWindowDto window)
    {
        return new TokenMonitorLimitWindowSignalRDto
        {
            Kind = window.Kind,
            Label = window.Label,
            UsedPercent = window.UsedPercent,
            RemainingPercent = window.RemainingPercent,
            Used = window.Used,
            Limit = window.Limit,
            Remaining = window.Remaining,
            Currency = window.Currency,
            ResetsAtUtc = window.ResetsAtUtc?.UtcDateTime,
            WindowMinutes = window.WindowMinutes,
            ResetDescription = window.ResetDescription,
            MeterVisible = window.MeterVisible
        };
    }

    /// <summary>
    /// Returns null when there is no reset-credit section, rather than an empty one.
    /// </summary>
    private static TokenMonitorResetCreditsSignalRDto? ToResetCredits(TokenMonitorResetCreditsDto? credits)
    {
        if (credits is null)
        {
            return null;
        }

        // A missing AvailableCount becomes 0, while a count of 3 stays 3. Each expiration is
        // converted to UTC in its original order.
        return new TokenMonitorResetCreditsSignalRDto
        {
            AvailableCount = credits.AvailableCount ?? 0,
            NextExpiresAtUtc = credits.NextExpiresAtUtc?.UtcDateTime,
            ExpirationsUtc = credits.ExpirationsUtc.Select(expiration => expiration.UtcDateTime).ToList()
        };
    }

    /// <summary>
    /// Shared by all three period slots. A null slot returns null.
    /// </summary>
    private static TokenMonitorPeriodSignalRDto? ToPeriod(TokenMonitorPeriodDto? period)
    {
        if (period is null)
        {
            return null;
        }

        // Capabilities is built inline only when it is present. Each client entry is copied into a
        // new list with its tokens and cost.
        return new TokenMonitorPeriodSignalRDto
        {
            TotalTokens = period.TotalTokens,
            CostUsd = period.CostUsd,
            CacheReadTokens = period.CacheReadTokens,
            CacheWriteTokens = period.CacheWriteTokens,
            OutputTokens = period.OutputTokens,
            TimedTokens = period.TimedTokens,
            TimedOutputTokens = period.TimedOutputTokens,
            TimedDurationMs = period.TimedDurationMs,
            Capabilities = period.Capabilities is null
                ? null
                : new CalsaBex.Models.TokenMonitorPeriodCapabilitiesSignalRDto
                {
                    TokenComponents = period.Capabilities.TokenComponents,
                    Throughput = period.Capabilities.Throughput
                },
            Clients = period.Clients
                .Select(client => new TokenMonitorPeriodClientSignalRDto
                {
                    Client = client.Client,
                    Tokens = client.Tokens,
                    CostUsd = client.CostUsd
                })
                .ToList()
        };
    }
}
