/*
 * Turns quota-window usage samples into growth rates in percent per hour, giving a recent rate and
 * an average rate for each time-of-day period. Calculate groups the samples by provider and kind.
 * CalculateWindow walks each group's consecutive pairs, keeps the ones IsObservedPair accepts, and
 * credits each pair at its midpoint to the current-rate window and to a local-hour cell. It then
 * averages the per-hour rates by period. TokenMonitorTimeOfDayRatesService wraps this in a
 * 30-second cache behind a semaphore, so concurrent callers share one query and one calculation.
 */
using CalsaBex.Application.Contracts.Configuration;
using CalsaBex.Application.Contracts.Dto;

namespace CalsaBex.Application.Services;

/// <summary>
/// Pure, observed-history aggregation for the 24-hour rate chart. Time-of-day averages use
/// only active hours; idleness is not inferred from gaps in the history. The caller supplies
/// instants, quota-window samples and a time zone.
/// </summary>
public static class TokenMonitorTimeOfDayRates
{
    public const string Daytime = "daytime";
    public const string Nighttime = "nighttime";
    public const string LateNight = "lateNight";

    /// <summary>
    /// Hours are local and EndHour is exclusive, which matches PeriodOf. Nighttime wraps past
    /// midnight, running from 18 to 2.
    /// </summary>
    public static IReadOnlyList<TokenMonitorTimeOfDayPeriodDto> Periods() =>
    [
        new TokenMonitorTimeOfDayPeriodDto
        {
            Period = Daytime,
            StartHour = 8,
            EndHour = 18
        },
        new TokenMonitorTimeOfDayPeriodDto
        {
            Period = Nighttime,
            StartHour = 18,
            EndHour = 2
        },
        new TokenMonitorTimeOfDayPeriodDto
        {
            Period = LateNight,
            StartHour = 2,
            EndHour = 8
        }
    ];

    /// <summary>
    /// Hours 8–17 are daytime and 2–7 are late night; everything else (18–23 and 0–1) is nighttime.
    /// For example, hour 1 gives nighttime and hour 2 gives lateNight.
    /// </summary>
    public static string PeriodOf(int localHour) =>
        localHour is >= 8 and <= 17
            ? Daytime
            : localHour is < 18 and > 1 ? LateNight : Nighttime;

    public static int EffectiveLookbackDays(TokenMonitorHistoryOptions options)
    {
        ArgumentNullException.ThrowIfNull(options);
        // The lookback is capped at whole days of retention, with the fraction truncated. For
        // example, 30 days requested with 7.5 days of retention gives 7, and a negative request
        // gives 0.
        return Math.Clamp(options.TimeOfDayLookbackDays, 0, Math.Max(0, (int)options.Retention.TotalDays));
    }

    /// <summary>
    /// Computes last-hour and historical period rates. <paramref name="series"/> must be
    /// chronological within each provider/kind pair.
    /// </summary>
    public static TokenMonitorTimeOfDayRatesDto Calculate(
        IReadOnlyList<TokenMonitorWindowSeriesPoint> series,
        DateTimeOffset now,
        TimeZoneInfo zone,
        TokenMonitorHistoryOptions options)
    {
        ArgumentNullException.ThrowIfNull(series);
        ArgumentNullException.ThrowIfNull(zone);
        ArgumentNullException.ThrowIfNull(options);

        var lookbackDays = EffectiveLookbackDays(options);
        var lookbackStart = now - TimeSpan.FromDays(lookbackDays);
        var localNow = ToLocal(now, zone);
        // Identifies the still-incomplete current local hour, which CalculateWindow leaves out of
        // the period averages.
        var nowCell = new HourCell(DateOnly.FromDateTime(localNow.DateTime), localNow.Hour);

        // GroupBy keeps input order within each group, which the chronological precondition relies
        // on.
        var windows = series
            .GroupBy(point => (point.Provider, point.Kind))
            .Select(group => CalculateWindow(
                group.Key.Provider,
                group.Key.Kind,
                group.ToList(),
                now,
                nowCell,
                lookbackStart,
                zone,
                options))
            .ToList();

        return new TokenMonitorTimeOfDayRatesDto
        {
            GeneratedAtUtc = now,
            CurrentPeriod = PeriodOf(localNow.Hour),
            LookbackDays = lookbackDays,
            Periods = Periods(),
            Windows = windows
        };
    }

    private static TokenMonitorTimeOfDayWindowRatesDto CalculateWindow(
        string provider,
        string kind,
        IReadOnlyList<TokenMonitorWindowSeriesPoint> points,
        DateTimeOffset now,
        HourCell nowCell,
        DateTimeOffset lookbackStart,
        TimeZoneInfo zone,
        TokenMonitorHistoryOptions options)
    {
        var cells = new Dictionary<HourCell, CellTotals>();
        var currentWindowStart = now - options.CurrentRateSpan;
        var currentGrowth = 0d;
        var currentObserved = TimeSpan.Zero;

        // Each step pairs a sample with the one before it; a group with fewer than two points
        // contributes no growth.
        for (var index = 1; index < points.Count; index++)
        {
            var from = points[index - 1];
            var to = points[index];
            if (!IsObservedPair(from, to, options, out var observed))
            {
                continue;
            }

            var growth = to.UsedPercent - from.UsedPercent;
            // Growth is credited at the pair's midpoint; for example, samples at 10:00 and 10:10
            // count at 10:05. A pair that straddles an hour boundary therefore goes entirely into
            // one cell.
            var effectiveAt = from.ObservedAtUtc + TimeSpan.FromTicks(observed.Ticks / 2);
            // The current-rate window is set by CurrentRateSpan and is checked separately from the
            // lookback filter below.
            if (effectiveAt >= currentWindowStart && effectiveAt <= now)
            {
                currentGrowth += growth;
                currentObserved += observed;
            }

            if (effectiveAt < lookbackStart || effectiveAt > now)
            {
                continue;
            }

            // Cells are keyed by local date and hour, so the same hour on different days forms
            // separate cells.
            var local = ToLocal(effectiveAt, zone);
            var cell = new HourCell(DateOnly.FromDateTime(local.DateTime), local.Hour);
            if (!cells.TryGetValue(cell, out var totals))
            {
                totals = new CellTotals();
                cells[cell] = totals;
            }

            totals.Growth += growth;
            totals.Observed += observed;
        }

        var activeRates = PeriodOrder.ToDictionary(
            period => period,
            _ => new List<double>(),
            StringComparer.Ordinal);
        // Skips the current hour, hours with less observed time than TimeOfDayMinObservedPerHour,
        // and hours without positive growth, so flat hours are never counted as active. For
        // example, 3% growth over 30 observed minutes gives a rate of 6%/h.
        foreach (var (id, totals) in cells)
        {
            if (id == nowCell
                || totals.Observed < options.TimeOfDayMinObservedPerHour
                || totals.Growth <= 0)
            {
                continue;
            }

            activeRates[PeriodOf(id.Hour)].Add(totals.Growth / totals.Observed.TotalHours);
        }

        // Each period's average is an unweighted mean of its hourly rates. It stays null until the
        // period has TimeOfDayMinActiveHours active hours.
        var periodRates = PeriodOrder.Select(period =>
        {
            var rates = activeRates[period];
            return new TokenMonitorTimeOfDayPeriodRateDto
            {
                Period = period,
                ActiveHours = rates.Count,
                AverageRatePercentPerHour = rates.Count < options.TimeOfDayMinActiveHours
                    ? null
                    : rates.Average()
            };
        }).ToList();

        // The current rate is total growth divided by total observed time; for example, 2% over 20
        // minutes gives 6%/h. It is null when the observed time is below CurrentRateMinObserved.
        return new TokenMonitorTimeOfDayWindowRatesDto
        {
            Provider = provider,
            Kind = kind,
            CurrentRatePercentPerHour = currentObserved >= options.CurrentRateMinObserved
                ? currentGrowth / currentObserved.TotalHours
                : null,
            PeriodRates = periodRates
        };
    }

    private static bool IsObservedPair(
        TokenMonitorWindowSeriesPoint from,
        TokenMonitorWindowSeriesPoint to,
        TokenMonitorHistoryOptions options,
        out TimeSpan observed)
    {
        // A pair is rejected when time does not advance, when the gap exceeds GapThreshold, when
        // the quota source changes, or when usage falls.
        observed = to.ObservedAtUtc - from.ObservedAtUtc;
        if (observed <= TimeSpan.Zero || observed > options.GapThreshold)
        {
            return false;
        }

        if (from.QuotaSource != to.QuotaSource || to.UsedPercent < from.UsedPercent)
        {
            return false;
        }

        // A pair is accepted when either sample lacks a reset time. Otherwise only a reset time
        // that moves later by more than ResetTolerance rejects it; an earlier reset time always
        // passes this check.
        return from.ResetsAtUtc is not { } resetsAt
            || to.ResetsAtUtc is not { } nextReset
            || nextReset - resetsAt <= options.ResetTolerance;
    }

    /// <summary>
    /// Uses the zone's offset at that instant, so daylight-saving changes apply to each sample
    /// individually.
    /// </summary>
    private static DateTimeOffset ToLocal(DateTimeOffset instant, TimeZoneInfo zone) =>
        instant.ToOffset(zone.GetUtcOffset(instant));

    private static readonly string[] PeriodOrder = [Daytime, Nighttime, LateNight];

    /// <summary>
    /// This is a class, so the totals fetched from the dictionary can be updated in place.
    /// </summary>
    private sealed class CellTotals
    {
        public double Growth { get; set; }

        public TimeSpan Observed { get; set; }
    }

    private readonly record struct HourCell(DateOnly Date, int Hour);
}

/// <summary>
/// 30-second memory cache and single-flight coordinator for the time-of-day rates.
/// </summary>
public sealed class TokenMonitorTimeOfDayRatesService
{
    public static readonly TimeSpan CacheDuration = TimeSpan.FromSeconds(30);

    private readonly Func<DateTimeOffset, DateTimeOffset, CancellationToken, Task<IReadOnlyList<TokenMonitorWindowSeriesPoint>>> _queryWindowSeries;
    private readonly TokenMonitorHistoryOptions _options;
    private readonly TimeProvider _timeProvider;
    private readonly TimeZoneInfo _timeZone;
    /// <summary>
    /// Allows only one GetAsync past this point at a time, so callers waiting behind a refresh then
    /// find the fresh cache entry.
    /// </summary>
    private readonly SemaphoreSlim _gate = new(1, 1);
    private TokenMonitorTimeOfDayRatesDto? _cached;
    private DateTimeOffset _cachedAt;

    public TokenMonitorTimeOfDayRatesService(
        Func<DateTimeOffset, DateTimeOffset, CancellationToken, Task<IReadOnlyList<TokenMonitorWindowSeriesPoint>>> queryWindowSeries,
        TokenMonitorHistoryOptions options,
        TimeProvider timeProvider,
        TimeZoneInfo timeZone)
    {
        _queryWindowSeries = queryWindowSeries ?? throw new ArgumentNullException(nameof(queryWindowSeries));
        _options = options ?? throw new ArgumentNullException(nameof(options));
        _timeProvider = timeProvider ?? throw new ArgumentNullException(nameof(timeProvider));
        _timeZone = timeZone ?? throw new ArgumentNullException(nameof(timeZone));
    }

    public async Task<TokenMonitorTimeOfDayRatesDto> GetAsync(CancellationToken cancellationToken = default)
    {
        await _gate.WaitAsync(cancellationToken);
        try
        {
            var now = _timeProvider.GetUtcNow();
            var age = now - _cachedAt;
            // The check that age is not negative rejects the cached value if the clock has moved
            // behind _cachedAt.
            if (_cached is not null && age >= TimeSpan.Zero && age < CacheDuration)
            {
                return _cached;
            }

            // The fetch range matches the lookback that Calculate applies.
            var fetchFrom = now - TimeSpan.FromDays(TokenMonitorTimeOfDayRates.EffectiveLookbackDays(_options));
            var series = await _queryWindowSeries(fetchFrom, now, cancellationToken);
            var dto = TokenMonitorTimeOfDayRates.Calculate(series, now, _timeZone, _options);
            _cached = dto;
            _cachedAt = now;
            return dto;
        }
        finally
        {
            // Releasing in finally keeps a failed or cancelled query from blocking later callers,
            // and such failures leave the cache unchanged.
            _gate.Release();
        }
    }
}
