/*
 * Compares each candidate token monitor sample with the last written one and returns Write, Skip
 * or Hold. Decide runs its checks in a fixed order, so state changes and heartbeats win over the
 * usage throttle. IsExhausted and UsageChanged are its helpers.
 */
using CalsaBex.Application.Contracts.Configuration;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.Orleans;

namespace CalsaBex.Application.Services;

/// <summary>
/// Decides whether a token monitor sample is persisted: a first sample, a status or exhausted-state
/// change and a heartbeat are written at once; a usage change is written once MinInterval has passed
/// since the last written sample, and held until then; an unchanged sample is skipped.
/// </summary>
internal static class TokenMonitorHistoryPolicy
{
    public static TokenMonitorHistoryDecision Decide(
        TokenMonitorHistorySampleRecord? lastWritten,
        TokenMonitorHistorySampleRecord candidate,
        DateTimeOffset now,
        TokenMonitorHistoryOptions options)
    {
        if (lastWritten is null)
        {
            return TokenMonitorHistoryDecision.Write;
        }

        // Runs before the change check, so a sample observed at or before the last written one is
        // skipped even when its status differs.
        if (candidate.ObservedAtUtc <= lastWritten.ObservedAtUtc)
        {
            return TokenMonitorHistoryDecision.Skip;
        }

        // A changed DateKey also forces a write, so the first sample of a new day is always
        // recorded.
        if (candidate.Status != lastWritten.Status
            || candidate.QuotaStatus != lastWritten.QuotaStatus
            || candidate.FailureReason != lastWritten.FailureReason
            || !string.Equals(candidate.DateKey, lastWritten.DateKey, StringComparison.Ordinal)
            || IsExhausted(candidate) != IsExhausted(lastWritten))
        {
            return TokenMonitorHistoryDecision.Write;
        }

        // Age is measured from now, not from the candidate's ObservedAtUtc. For example, with
        // MinInterval at one minute, a usage change 30 seconds after the last write returns Hold,
        // and the same change at 90 seconds returns Write.
        var age = now - lastWritten.ObservedAtUtc;
        if (age >= options.HeartbeatInterval)
        {
            return TokenMonitorHistoryDecision.Write;
        }

        if (!UsageChanged(lastWritten, candidate))
        {
            return TokenMonitorHistoryDecision.Skip;
        }

        return age >= options.MinInterval ? TokenMonitorHistoryDecision.Write : TokenMonitorHistoryDecision.Hold;
    }

    /// <summary>
    /// A null RemainingPercent does not match the pattern, so only windows reporting zero or less
    /// count as exhausted.
    /// </summary>
    private static bool IsExhausted(TokenMonitorHistorySampleRecord sample) =>
        sample.Windows.Any(window => window.RemainingPercent is <= 0);

    private static bool UsageChanged(TokenMonitorHistorySampleRecord previous, TokenMonitorHistorySampleRecord current)
    {
        if (previous.TotalTokens != current.TotalTokens || previous.CostUsd != current.CostUsd)
        {
            return true;
        }

        // Windows sharing a key keep the first UsedPercent. The count comparison catches added or
        // removed windows, and the lookup catches new keys or changed percentages.
        var previousWindows = previous.Windows
            .GroupBy(window => (window.Provider, window.Kind, window.Label))
            .ToDictionary(group => group.Key, group => group.First().UsedPercent);
        return current.Windows.Count != previous.Windows.Count
            || current.Windows.Any(window => !previousWindows.TryGetValue((window.Provider, window.Kind, window.Label), out var used) || used != window.UsedPercent);
    }
}
