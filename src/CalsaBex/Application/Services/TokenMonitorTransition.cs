/*
 * Turns a resolved source choice into the in-process collectors to run, and compares two usage
 * snapshots for status transitions and value changes. From reads each slot's preset and source.
 * The fingerprint helpers serialize limits and periods after rebuilding providers from a fixed set
 * of fields, so other provider properties are left out of the value comparison.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using CalsaBex.Application.Contracts.Dto;

namespace CalsaBex.Application.Services;

/// <summary>
/// Named in-process collection switches.
/// Each value is false when an external preset owns that source.
/// </summary>
public sealed record TokenMonitorRequestPlan(
    bool MagpieUsage,
    bool MagpieQuotas,
    bool HostHubStats,
    bool Tokscale,
    bool LegacyFile)
{
    public static TokenMonitorRequestPlan None { get; } = new(
        MagpieUsage: false,
        MagpieQuotas: false,
        HostHubStats: false,
        Tokscale: false,
        LegacyFile: false);

    /// <summary>
    /// Tokscale and LegacyFile never make this true; only the Magpie and host hub switches do.
    /// </summary>
    public bool NeedsNetwork => MagpieUsage || MagpieQuotas || HostHubStats;

    public static TokenMonitorRequestPlan From(TokenMonitorResolvedSources sources)
    {
        ArgumentNullException.ThrowIfNull(sources);

        // A non-null preset on a slot turns off every collector for that slot: with a usage preset
        // set and usage source magpie, MagpieUsage is false.
        var requestMagpieUsage = sources.Usage.PresetStatus is null
            && sources.Usage.Source == TokenMonitorUsageSource.magpie;
        var requestMagpieQuotas = sources.Quota.PresetStatus is null
            && sources.Quota.Source == TokenMonitorQuotaSource.magpie;
        var requestHostHubUsage = sources.Usage.PresetStatus is null
            && sources.Usage.Source == TokenMonitorUsageSource.hostHub;
        var requestHostHubQuotas = sources.Quota.PresetStatus is null
            && sources.Quota.Source == TokenMonitorQuotaSource.hostHub;
        var requestTokscale = sources.Usage.PresetStatus is null
            && sources.Usage.Source == TokenMonitorUsageSource.tokscale;
        var requestLegacy = sources.Usage.PresetStatus is null
            && sources.Usage.Source == TokenMonitorUsageSource.file;

        // Usage and quota share one host hub switch, so it is on when either slot picks hostHub
        // with no preset.
        return new TokenMonitorRequestPlan(
            requestMagpieUsage,
            requestMagpieQuotas,
            requestHostHubUsage || requestHostHubQuotas,
            requestTokscale,
            requestLegacy);
    }
}

internal static class TokenMonitorSnapshotFingerprint
{
    /// <summary>
    /// Web defaults give camelCase names, and skipping nulls keeps a null Limits out of the JSON.
    /// </summary>
    private static readonly JsonSerializerOptions FingerprintOptions = new(JsonSerializerDefaults.Web)
    {
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull
    };

    public static bool TransitionChanged(
        TokenMonitorUsageSnapshotDto previous,
        TokenMonitorUsageSnapshotDto current)
    {
        // Only status, source and failure fields count here; token totals, cost and limits are
        // left to ValuesChanged.
        return previous.Status != current.Status
            || previous.Source != current.Source
            || previous.FailureReason != current.FailureReason
            || previous.QuotaStatus != current.QuotaStatus
            || previous.QuotaSource != current.QuotaSource
            || previous.QuotaFailureReason != current.QuotaFailureReason;
    }

    public static bool ValuesChanged(
        TokenMonitorUsageSnapshotDto previous,
        TokenMonitorUsageSnapshotDto current)
    {
        // Short-circuiting means the two serializations run only when date key, totals and cost
        // are all equal.
        return !string.Equals(previous.DateKey, current.DateKey, StringComparison.Ordinal)
            || previous.TotalTokens != current.TotalTokens
            || previous.CostUsd != current.CostUsd
            || !string.Equals(Fingerprint(previous), Fingerprint(current), StringComparison.Ordinal);
    }

    public static string Fingerprint(TokenMonitorUsageSnapshotDto snapshot)
    {
        var volatileFree = new
        {
            Limits = WithoutUpdateTimes(snapshot.Limits),
            snapshot.Periods
        };
        return JsonSerializer.Serialize(volatileFree, FingerprintOptions);
    }

    public static TokenMonitorLimitsDto? WithoutUpdateTimes(TokenMonitorLimitsDto? limits)
    {
        if (limits is null)
        {
            return null;
        }

        // Builds new objects, leaving the snapshot's own limits untouched; Windows is copied as
        // the same reference.
        return new TokenMonitorLimitsDto
        {
            RefreshMs = limits.RefreshMs,
            Providers = limits.Providers.Select(provider => new TokenMonitorLimitProviderDto
            {
                Provider = provider.Provider,
                Status = provider.Status,
                PlanLabel = provider.PlanLabel,
                Windows = provider.Windows,
                BalanceUsd = provider.BalanceUsd,
                ResetCredits = provider.ResetCredits
            }).ToList()
        };
    }
}
