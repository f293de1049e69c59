namespace CalsaBex.Application.Contracts.Configuration;

/// <summary>
/// Central tunable for the Token Monitor sampling ledger. Every other knob
/// (retention window, absence threshold, fallback page size, the histogram's
/// active-hour gate, and the current-rate estimator) follows from these.
/// </summary>
public class TokenMonitorHistoryOptions
{
    /// <summary>
    /// Properties bind from the nested section "TokenMonitor:History".
    /// </summary>
    public const string SectionName = "TokenMonitor:History";

    /// <summary>
    /// Most recent raw 5-min points (and tokens-by-tier-hourly rows) to
    /// retain. Anything older is reduced into <c>*_daily</c> and pruned.
    /// </summary>
    public TimeSpan Retention { get; set; } = TimeSpan.FromDays(90);

    /// <summary>
    /// Retention window for hourly rollup rows.
    /// </summary>
    public TimeSpan HourlyRetention { get; set; } = TimeSpan.FromDays(400);

    /// <summary>
    /// SQLite file path. Defaults to <c>data/token-monitor-history.db</c>
    /// under the resolved runtime data root when left null.
    /// </summary>
    public string? DatabasePath { get; set; }

    /// <summary>
    /// Minimum spacing between persisted sub-heartbeat points when usage
    /// still changes. Busy periods may bypass it to refresh the current
    /// observation interval when its age reaches one minute.
    /// </summary>
    public TimeSpan MinInterval { get; set; } = TimeSpan.FromMinutes(1);

    /// <summary>
    /// Expected upper bound on silence while sampling is active and idle.
    /// Usage changes and exhausted-state transitions may still be persisted
    /// before the next heartbeat. A real gap happens whenever
    /// <c>observation gap &gt; TokenMonitorHistoryOptions.GapThreshold</c>.
    /// </summary>
    public TimeSpan HeartbeatInterval { get; set; } = TimeSpan.FromMinutes(15);

    /// <summary>
    /// Maximum number of rows the history endpoint returns when the
    /// caller does not specify <c>pageSize</c>.
    /// </summary>
    public int DefaultPageSize { get; set; } = 200;

    /// <summary>
    /// Hard upper bound on <c>pageSize</c> supplied by callers; anything
    /// larger is clamped silently.
    /// </summary>
    public int MaxPageSize { get; set; } = 1000;

    /// <summary>
    /// Longest window the hourly tokens-by-tier history endpoint accepts
    /// before it returns <see cref="HistoryQueryErrorCodes.RangeTooWide"/>.
    /// </summary>
    public int MaxHourlyRangeDays { get; set; } = 90;

    /// <summary>
    /// How far back the read-time time-of-day reconstruction walks.
    /// </summary>
    public int TimeOfDayLookbackDays { get; set; } = 14;

    /// <summary>
    /// Minimum number of distinct days a UTC hour must be observed before
    /// the histogram emits a current-vs-typical delta for that hour.
    /// </summary>
    public int TimeOfDayMinActiveHours { get; set; } = 3;

    /// <summary>
    /// Smallest observed duration (in absolute time rather than sample
    /// count) required before a UTC hour's tokens/non-token-seconds are
    /// admitted into the histogram. A multi-day outage inside one UTC hour
    /// expands that hour's overlapping fixed-bin buckets with synthesized
    /// zero-usage samples; the resulting mass is shorter than this floor
    /// in real wall-clock time and gets excluded so the count
    /// <see cref="TimeOfDayMinActiveHours"/> reflects genuine coverage. The
    /// default of 10 minutes is comfortably below one heartbeat interval
    /// so healthy 5-minute cadence still lands in the histogram after a
    /// single sample.
    /// </summary>
    public TimeSpan TimeOfDayMinObservedPerHour { get; set; } = TimeSpan.FromMinutes(10);

    /// <summary>
    /// Trailing window of raw samples consumed by the current-vs-typical
    /// tokens/hour delta. Defaults to one hour so a single high-fidelity
    /// sample cannot dominate the per-second rate.
    /// </summary>
    public TimeSpan CurrentRateSpan { get; set; } = TimeSpan.FromHours(1);

    /// <summary>
    /// Minimum accumulated <c>observationSeconds</c> inside
    /// <see cref="CurrentRateSpan"/> before the current-vs-typical delta
    /// is emitted. Prevents post-restart spikes from comparing against
    /// the prior baseline.
    /// </summary>
    public TimeSpan CurrentRateMinObserved { get; set; } = TimeSpan.FromMinutes(15);

    /// <summary>
    /// Tolerance for per-provider reset alignment.
    /// </summary>
    public TimeSpan ResetTolerance { get; set; } = TimeSpan.FromMinutes(5);

    /// <summary>
    /// Derived cutoff above which one stored observation is treated as a
    /// process gap instead of being credited to the active-time histogram.
    /// </summary>
    public TimeSpan GapThreshold => HeartbeatInterval + TimeSpan.FromMinutes(5);
}
