using CalsaBex.Application.Contracts.Dto;

namespace CalsaBex.Application.Services;

/// <summary>单个额度窗口的转换记录。</summary>
public sealed record TokenUsageTransition(
    TokenUsageAlertKind Kind,
    string AlertId,
    string Provider,
    string WindowKind,
    string WindowLabel,
    int? WindowMinutes,
    double UsedPercent,
    double RemainingPercent,
    DateTimeOffset? ResetsAtUtc,
    DateTimeOffset DetectedAtUtc);

/// <summary>根据额度快照顺序识别“即将超限”和“真正用尽”两个边沿。</summary>
public sealed class TokenMonitorQuotaAlertTracker
{
    /// <summary>
    /// Warning thresholds are clamped into 50..99, so a configured 0 warns at 50 and 100 warns at
    /// 99; the warning never coincides with exhaustion.
    /// </summary>
    private const int MinThresholdPercent = 50;
    private const int MaxThresholdPercent = 99;
    /// <summary>
    /// Keyed by normalised provider and window kind; state lives for the tracker's lifetime and is
    /// cleared only by Reset.
    /// </summary>
    private readonly Dictionary<string, WindowState> _windows = new(StringComparer.Ordinal);

    /// <summary>
    /// Returns only the edges produced by this snapshot; an empty list means nothing changed or the
    /// snapshot was unusable, and window state is left untouched.
    /// </summary>
    public IReadOnlyList<TokenUsageTransition> Evaluate(
        TokenMonitorUsageSnapshotDto snapshot,
        int warningThresholdPercent,
        DateTimeOffset now)
    {
        // “Available but stale/cached/failed” usually means the quota source failed
        // and the panel is still showing the previous numbers. It must not run the
        // level state machine: otherwise a stale high percentage can redeliver an
        // exhausted edge, or an exhausted candidate can rebaseline to normal. Resume
        // detection on the next truthful sample instead.
        if (!IsUsable(snapshot))
        {
            return Array.Empty<TokenUsageTransition>();
        }

        var limits = snapshot.Limits;
        var threshold = Math.Clamp(
            warningThresholdPercent,
            MinThresholdPercent,
            MaxThresholdPercent);
        var transitions = new List<TokenUsageTransition>();

        foreach (var provider in limits.Providers)
        {
            if (string.IsNullOrWhiteSpace(provider.Provider) ||
                ScheduledPlanQuotaResetCondition.IsStale(provider, limits, now))
            {
                continue;
            }

            foreach (var window in provider.Windows)
            {
                // An explicit false hides the meter, while null still counts as visible; windows
                // with neither percentage are skipped rather than treated as zero.
                if (window.MeterVisible == false ||
                    string.IsNullOrWhiteSpace(window.Kind) ||
                    ReadPercentages(window) is not var (used, remaining))
                {
                    continue;
                }

                EvaluateWindow(provider.Provider, window, used, remaining, threshold, now, transitions);
            }
        }

        return transitions;
    }

    public void Reset() => _windows.Clear();

    internal static bool IsUsable(TokenMonitorUsageSnapshotDto? snapshot) =>
        TokenMonitorQuotaGate.IsUsable(snapshot);

    private void EvaluateWindow(
        string provider,
        TokenMonitorLimitWindowDto window,
        double used,
        double remaining,
        int threshold,
        DateTimeOffset now,
        List<TokenUsageTransition> transitions)
    {
        var key = WindowKey(provider, window.Kind);
        var periodResetAt = window.ResetsAtUtc?.ToUniversalTime();
        // Either reading alone marks exhaustion, because the two percentages may come from
        // separate upstream fields that disagree.
        var exhausted = remaining <= 0 || used >= 100;

        // The first sighting of a window only records a baseline and never alerts, so a start-up
        // already above the threshold stays silent until the level changes.
        if (!_windows.TryGetValue(key, out var state))
        {
            _windows[key] = new WindowState(
                BaselineLevel(exhausted, used, threshold),
                periodResetAt);
            return;
        }

        // A changed persisted reset timestamp identifies a new billing period
        // (including the quiet cycle where used naturally returns to 0). Only
        // emit a reset edge for an open alert: when FileMonitorSupervisor was late
        // and baselines ran after the period already rolled forward, there is no
        // old warning/exhausted alert to receiver-dedup, and fabricating a
        // "reset" notification would be a false positive.
        if (periodResetAt is { } current &&
            state.PeriodResetAtUtc is { } previous &&
            (current - previous).Duration() > ScheduledPlanQuotaResetCondition.SameWindowTolerance)
        {
            if (state.Level != WindowLevel.Normal)
            {
                transitions.Add(Build(
                    TokenUsageAlertKind.reset,
                    provider,
                    window,
                    used,
                    remaining,
                    periodResetAt,
                    state.PeriodResetAtUtc,
                    now));
            }

            state.Level = WindowLevel.Normal;
            state.PeriodResetAtUtc = periodResetAt;
        }
        else if (state.PeriodResetAtUtc is null && periodResetAt is not null)
        {
            state.PeriodResetAtUtc = periodResetAt;
        }

        if (exhausted)
        {
            if (state.Level != WindowLevel.Exhausted)
            {
                transitions.Add(Build(
                    TokenUsageAlertKind.exhausted,
                    provider,
                    window,
                    used,
                    remaining,
                    periodResetAt,
                    state.PeriodResetAtUtc,
                    now));
                state.Level = WindowLevel.Exhausted;
            }

            return;
        }

        // From Exhausted, a reading that falls back between the threshold and 100 steps down to
        // Warned silently. A second warning in the same period would duplicate the exhausted
        // alert.
        if (used >= threshold)
        {
            if (state.Level == WindowLevel.Normal)
            {
                transitions.Add(Build(
                    TokenUsageAlertKind.warning,
                    provider,
                    window,
                    used,
                    remaining,
                    periodResetAt,
                    state.PeriodResetAtUtc,
                    now));
                state.Level = WindowLevel.Warned;
            }
            else if (state.Level == WindowLevel.Exhausted)
            {
                state.Level = WindowLevel.Warned;
            }
            return;
        }

        // Reset clears an actual alert only; a benign startup baseline near 0 stays quiet.
        if (state.Level != WindowLevel.Normal)
        {
            transitions.Add(Build(
                TokenUsageAlertKind.reset,
                provider,
                window,
                used,
                remaining,
                periodResetAt,
                state.PeriodResetAtUtc,
                now));
        }
        // Any reading below the threshold returns to Normal, so a later climb in the same period
        // can warn again.
        state.Level = WindowLevel.Normal;
    }

    private enum WindowLevel
    {
        Normal,
        Warned,
        Exhausted,
    }

    /// <summary>
    /// Mutable per-window state; Level holds the last alert edge emitted, and PeriodResetAtUtc
    /// holds the reset time of the period being tracked.
    /// </summary>
    private sealed class WindowState
    {
        public WindowState(WindowLevel level, DateTimeOffset? periodResetAtUtc)
        {
            Level = level;
            PeriodResetAtUtc = periodResetAtUtc;
        }

        public WindowLevel Level { get; set; }

        public DateTimeOffset? PeriodResetAtUtc { get; set; }
    }
    private static WindowLevel BaselineLevel(bool exhausted, double used, int threshold)
    {
        if (exhausted)
        {
            return WindowLevel.Exhausted;
        }

        return used >= threshold ? WindowLevel.Warned : WindowLevel.Normal;
    }

    /// <summary>
    /// Derives a missing side from the other, so used 30 and remaining null gives (30, 70). Both
    /// are clamped to 0..100, and they are not forced to add up to 100 when both are given.
    /// </summary>
    private static (double Used, double Remaining)? ReadPercentages(TokenMonitorLimitWindowDto window)
    {
        if (window.UsedPercent is null && window.RemainingPercent is null)
        {
            return null;
        }

        var used = window.UsedPercent is { } usedValue
            ? usedValue
            : 100 - window.RemainingPercent!.Value;
        var remaining = window.RemainingPercent is { } remainingValue
            ? remainingValue
            : 100 - window.UsedPercent!.Value;

        return (
            Math.Clamp(used, 0, 100),
            Math.Clamp(remaining, 0, 100));
    }

    private static TokenUsageTransition Build(
        TokenUsageAlertKind kind,
        string provider,
        TokenMonitorLimitWindowDto window,
        double used,
        double remaining,
        DateTimeOffset? resetAt,
        DateTimeOffset? periodResetAt,
        DateTimeOffset now)
    {
        // The current providers round their upstream reset deadlines to whole
        // minutes, so adjacent snapshots of one period differ only by jitter
        // below a minute. Truncation keeps that jitter inside the id; a real
        // wall-clock period rollover still changes the minute — and the
        // receiver's persisted [transitionKey] — so each cycle alerts once.
        var periodMinute = periodResetAt?.ToUnixTimeSeconds() / 60 ?? 0;
        // Period minute 0 stands for "no known reset time", so every alert of one kind in such a
        // window shares one id.
        var id = $"{kind}:{provider}:{window.Kind}:{periodMinute}";
        return new TokenUsageTransition(
            kind,
            id,
            provider,
            window.Kind,
            window.Label,
            window.WindowMinutes,
            used,
            remaining,
            resetAt,
            now);
    }

    private static string WindowKey(string provider, string kind) =>
        $"{provider.Trim().ToLowerInvariant()}\u001f{kind.Trim().ToLowerInvariant()}";
}
