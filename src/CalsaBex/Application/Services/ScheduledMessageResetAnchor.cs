using CalsaBex.Application.Contracts.Dto;
using CalsaBex.Models;

namespace CalsaBex.Application.Services;

/// <summary>
/// Resolves the due time of a scheduled message anchored to the session reset: the reset time of
/// the executor's five-hour session window in the latest usage quota, plus the chosen offset.
/// </summary>
public static class ScheduledMessageResetAnchor
{
    public static IReadOnlyList<int> OfferedOffsetMinutes { get; } = [1, 3, 5];

    public static bool IsOfferedOffset(int offsetMinutes) => OfferedOffsetMinutes.Contains(offsetMinutes);

    /// <summary>
    /// Only executors whose quota the token monitor reads can be anchored. A missing, unusable or
    /// stale quota, a missing window or reset time, and a due time already past are refusals.
    /// </summary>
    public static ScheduledMessageResetDecision Resolve(
        TokenMonitorUsageSnapshotDto? snapshot,
        AIProviderType? executorType,
        int offsetMinutes,
        DateTimeOffset now)
    {
        var providerName = executorType switch
        {
            AIProviderType.ClaudeCodeCli => ScheduledPlanQuotaResetCondition.ClaudeProvider,
            AIProviderType.CodexCli => "codex",
            _ => null
        };
        if (providerName is null)
        {
            return Refuse(ScheduledMessageResetRefusal.Unsupported);
        }

        if (snapshot?.Limits is not { } limits || !TokenMonitorQuotaGate.IsUsable(snapshot))
        {
            return Refuse(ScheduledMessageResetRefusal.QuotaUnavailable);
        }

        var provider = limits.Providers.FirstOrDefault(item => string.Equals(item.Provider, providerName, StringComparison.OrdinalIgnoreCase));
        if (provider is null || ScheduledPlanQuotaResetCondition.IsStale(provider, limits, now))
        {
            return Refuse(ScheduledMessageResetRefusal.QuotaUnavailable);
        }

        var window = provider.Windows.FirstOrDefault(ScheduledPlanQuotaResetCondition.IsFiveHourSessionWindow);
        if (window?.ResetsAtUtc is not { } resetAt)
        {
            return Refuse(ScheduledMessageResetRefusal.WindowUnavailable);
        }

        var dueAt = resetAt.ToUniversalTime().AddMinutes(offsetMinutes);
        return dueAt <= now
            ? Refuse(ScheduledMessageResetRefusal.ResetPassed)
            : new ScheduledMessageResetDecision(dueAt, null);
    }

    private static ScheduledMessageResetDecision Refuse(ScheduledMessageResetRefusal refusal) => new(null, refusal);
}

/// <summary>Either the due time of the message or the reason it cannot be anchored.</summary>
public sealed record ScheduledMessageResetDecision(DateTimeOffset? DueAtUtc, ScheduledMessageResetRefusal? Refusal);
