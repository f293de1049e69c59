using System.Linq;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.Models;

namespace CalsaBex.Application.Services;

/// <summary>
/// Pure evaluator for the quota-reset schedule condition, kept separate from
/// occurrence computation so it can be unit-tested against synthetic snapshots
/// without a runner or DI container.
///
/// Evaluate inputs:
///   - snapshot: the latest TokenMonitorUsageSnapshot; may be null (probe unavailable)
///   - quotaReset: PlanQuotaReset settings
///   - now: injected clock value
///   - lastTriggeredResetAtUtc: reset time of the most recent triggered run on
///     this plan; null when the plan has never run. Used to suppress
///     double-firing inside the same window.
///
/// Decision rules:
///   - Only Claude provider; only kind == "session" with windowMinutes == 300
///     (or unspecified).
///   - Window must not be stale: provider.UpdatedAtUtc (falling back to
///     limits.UpdatedAtUtc) within 2 × refreshMs of now.
///   - remainingPercent >= MinRemainingPercent AND reset > Now AND
///     (reset - Now) <= MaxMinutesBeforeReset.
///   - Same-window detection: lastTriggeredResetAtUtc set AND new reset within
///     ±10 min of the last one. Wall-clock drift of a few seconds between two
///     snapshots of the same window must not look like a new window.
/// </summary>
public static class ScheduledPlanQuotaResetCondition
{
    public const string ClaudeProvider = "claude";
    public const string SessionKind = "session";
    public const int FiveHourWindowMinutes = 300;
    public const int DefaultRefreshMs = 300000;

    // Same-window tolerance: Claude's resets_at has small clock drift between
    // snapshots, but never legitimately differs by more than a few minutes.
    public static readonly TimeSpan SameWindowTolerance = TimeSpan.FromMinutes(10);

    public static ScheduledPlanQuotaResetDecision Evaluate(
        TokenMonitorUsageSnapshotDto? snapshot,
        PlanQuotaReset quotaReset,
        DateTimeOffset now,
        DateTimeOffset? lastTriggeredResetAtUtc)
    {
        ArgumentNullException.ThrowIfNull(quotaReset);

        // Any missing input means not due; the decision never throws for bad data, only for a null
        // quotaReset.
        if (snapshot is null || !TokenMonitorQuotaGate.IsUsable(snapshot))
            return new ScheduledPlanQuotaResetDecision(false, null);
        if (snapshot.Limits is null || quotaReset.MinRemainingPercent is null || quotaReset.MaxMinutesBeforeReset is null)
            return new ScheduledPlanQuotaResetDecision(false, null);

        var limits = snapshot.Limits;
        // Provider names compare case-insensitively, so "Claude" matches.
        var claudeProvider = limits.Providers.FirstOrDefault(item => string.Equals(item.Provider, ClaudeProvider, StringComparison.OrdinalIgnoreCase));
        if (claudeProvider is null) return new ScheduledPlanQuotaResetDecision(false, null);

        var sessionWindow = claudeProvider.Windows.FirstOrDefault(IsFiveHourSessionWindow);
        if (sessionWindow is null) return new ScheduledPlanQuotaResetDecision(false, null);

        if (IsStale(claudeProvider, limits, now))
            return new ScheduledPlanQuotaResetDecision(false, null);

        var remaining = RemainingPercent(sessionWindow);
        if (remaining is null || remaining.Value < quotaReset.MinRemainingPercent!.Value)
            return new ScheduledPlanQuotaResetDecision(false, null);

        // Remaining quota is checked before the reset time, so a window without a reset time is
        // never due.
        if (sessionWindow.ResetsAtUtc is not { } resetAt) return new ScheduledPlanQuotaResetDecision(false, null);

        var minutesUntilReset = (resetAt - now).TotalMinutes;
        // Example: with MaxMinutesBeforeReset 30, a reset 20 minutes away is due and one 45
        // minutes away is not; a reset at or before now is never due.
        if (minutesUntilReset <= 0.0 || minutesUntilReset > quotaReset.MaxMinutesBeforeReset!.Value)
            return new ScheduledPlanQuotaResetDecision(false, null);

        // A new window's reset is about five hours after the last one, far outside the 10-minute
        // tolerance.
        if (IsSameWindow(resetAt, lastTriggeredResetAtUtc))
            return new ScheduledPlanQuotaResetDecision(false, null);

        // The reset time is returned in UTC so the caller can store it as the plan's last
        // triggered reset.
        return new ScheduledPlanQuotaResetDecision(true, resetAt.ToUniversalTime());
    }

    public static bool IsSameWindow(DateTimeOffset resetAt, DateTimeOffset? lastTriggeredResetAtUtc) =>
        lastTriggeredResetAtUtc is { } last && (resetAt - last).Duration() <= SameWindowTolerance;

    internal static bool IsFiveHourSessionWindow(TokenMonitorLimitWindowDto window) =>
        string.Equals(window.Kind, SessionKind, StringComparison.OrdinalIgnoreCase) &&
        (window.WindowMinutes is null || window.WindowMinutes.Value == FiveHourWindowMinutes);

    private static double? RemainingPercent(TokenMonitorLimitWindowDto window)
    {
        if (window.RemainingPercent is { } remaining) return remaining;
        // Falls back to 100 - used. Example: used 35 gives remaining 65.
        return window.UsedPercent is { } used ? 100.0 - used : null;
    }

    internal static bool IsStale(TokenMonitorLimitProviderDto provider, TokenMonitorLimitsDto limits, DateTimeOffset now)
    {
        var observedAt = provider.UpdatedAtUtc ?? limits.UpdatedAtUtc;
        // With no timestamp the snapshot cannot be aged, so it is treated as fresh.
        if (observedAt is null) return false;
        var refreshMs = limits.RefreshMs ?? DefaultRefreshMs;
        // Example: the default 300000 ms refresh gives a 10-minute limit.
        var window = TimeSpan.FromMilliseconds(2.0 * refreshMs);
        return now - observedAt.Value > window;
    }
}

public sealed record ScheduledPlanQuotaResetDecision(bool IsDue, DateTimeOffset? ResetAtUtc);
