using System.Globalization;
using Microsoft.Extensions.Logging;
using CalsaBex.Models;

namespace CalsaBex.Application.Services;

/// <summary>
/// Calculates the next occurrence of a scheduled plan, interpreted in the
/// schedule's own time zone. Pure and stateless.
/// </summary>
public static class ScheduledPlanScheduleCalculator
{
    private const string DateFormat = "yyyy-MM-dd";
    private const string TimeFormat = "HH:mm";

    /// <summary>
    /// The next occurrence strictly after <paramref name="after"/>, in UTC.
    /// <c>null</c> when the schedule has no further occurrence — a quota-reset
    /// schedule never derives one from the clock at all.
    /// </summary>
    public static DateTimeOffset? GetNext(PlanSchedule schedule, DateTimeOffset after)
    {
        ArgumentNullException.ThrowIfNull(schedule);

        // Quota-reset runs are handed out by the quota phase, not derived from the clock.
        if (schedule.Mode == "quotaReset")
        {
            return null;
        }

        if (schedule.Mode == "once")
        {
            var runAt = schedule.RunAt ?? throw new InvalidOperationException("A one-time schedule needs a run time.");
            // A one-time run exactly at after is treated as already past.
            return runAt > after ? runAt : null;
        }

        if (schedule.Mode != "recurring")
        {
            throw new ArgumentException($"Unsupported schedule mode '{schedule.Mode}'.", nameof(schedule));
        }

        if (IsIntervalRule(schedule))
        {
            return GetNextInterval(ResolveInterval(schedule.Repeat), after);
        }

        var rule = ResolveRecurrence(schedule);
        if (rule.Weekdays.Count == 0)
        {
            return null;
        }

        // Starting one local day early catches an occurrence whose wall-clock date precedes the
        // UTC instant's local date; results at or before after are still dropped by the check
        // below.
        var localDate = DateOnly.FromDateTime(TimeZoneInfo.ConvertTime(after, rule.TimeZone).DateTime).AddDays(-1);
        if (localDate < rule.StartDate)
        {
            localDate = rule.StartDate;
        }

        // EndDate is inclusive, so a run on the last day can still be returned.
        while (localDate <= rule.EndDate)
        {
            if (rule.Weekdays.Contains(localDate.DayOfWeek))
            {
                var candidate = ToUtc(localDate.ToDateTime(rule.TimeOfDay), rule.TimeZone);
                if (candidate > after)
                {
                    return candidate;
                }
            }

            localDate = localDate.AddDays(1);
        }

        return null;
    }

    /// <summary>
    /// Every occurrence in the half-open range <c>[rangeStart, rangeEnd)</c>,
    /// ascending. Empty for <c>quotaReset</c> — that schedule has no occurrence
    /// from the clock.
    /// </summary>
    public static IReadOnlyList<DateTimeOffset> GetOccurrences(
        PlanSchedule schedule,
        DateTimeOffset rangeStart,
        DateTimeOffset rangeEnd)
    {
        ArgumentNullException.ThrowIfNull(schedule);
        if (rangeEnd <= rangeStart)
        {
            throw new ArgumentException("The range end must be after the range start.", nameof(rangeEnd));
        }

        if (schedule.Mode == "quotaReset")
        {
            return Array.Empty<DateTimeOffset>();
        }

        if (schedule.Mode == "once")
        {
            var runAt = schedule.RunAt ?? throw new InvalidOperationException("A one-time schedule needs a run time.");
            return runAt >= rangeStart && runAt < rangeEnd
                ? new[] { runAt }
                : Array.Empty<DateTimeOffset>();
        }

        if (IsIntervalRule(schedule))
        {
            return GetIntervalOccurrences(ResolveInterval(schedule.Repeat), rangeStart, rangeEnd);
        }

        var rule = ResolveRecurrence(schedule);
        if (rule.Weekdays.Count == 0)
        {
            return Array.Empty<DateTimeOffset>();
        }

        // One day of slack on each side of the range, because a daylight-saving shift can move the
        // converted instant across a local midnight; the exact bounds are applied after
        // conversion.
        var localStart = DateOnly.FromDateTime(TimeZoneInfo.ConvertTime(rangeStart, rule.TimeZone).DateTime).AddDays(-1);
        if (localStart < rule.StartDate)
        {
            localStart = rule.StartDate;
        }

        var localEnd = DateOnly.FromDateTime(TimeZoneInfo.ConvertTime(rangeEnd, rule.TimeZone).DateTime).AddDays(1);
        if (localEnd > rule.EndDate)
        {
            localEnd = rule.EndDate;
        }

        var occurrences = new List<DateTimeOffset>();
        for (var localDate = localStart; localDate <= localEnd; localDate = localDate.AddDays(1))
        {
            if (!rule.Weekdays.Contains(localDate.DayOfWeek))
            {
                continue;
            }

            var utc = ToUtc(localDate.ToDateTime(rule.TimeOfDay), rule.TimeZone);
            if (utc >= rangeStart && utc < rangeEnd)
            {
                occurrences.Add(utc);
            }
        }

        return occurrences;
    }

    /// <summary>
    /// Resolves a recorded time zone id, accepting the ids the schedule records
    /// on either operating system: a plan authored on Windows already stores the
    /// IANA id the client resolved on that machine, and a plan read on Linux must
    /// not need to know which platform wrote it. An id this machine does not
    /// support at all still fails, with a message that says so plainly.
    /// </summary>
    public static TimeZoneInfo ResolveTimeZone(string timeZoneId)
    {
        if (string.IsNullOrWhiteSpace(timeZoneId))
        {
            throw new ArgumentException("A recurring schedule needs a time zone.", nameof(timeZoneId));
        }

        try
        {
            // Surrounding whitespace is trimmed before the lookup, but the error message still
            // shows the id as it was given.
            return TimeZoneInfo.FindSystemTimeZoneById(timeZoneId.Trim());
        }
        catch (TimeZoneNotFoundException exception)
        {
            throw new ArgumentException($"Unknown time zone '{timeZoneId}'.", nameof(timeZoneId), exception);
        }
        catch (InvalidTimeZoneException exception)
        {
            throw new ArgumentException($"Invalid time zone '{timeZoneId}'.", nameof(timeZoneId), exception);
        }
    }

    /// <summary>
    /// Repeat may be null here; the null-conditional check makes that a non-interval rule.
    /// </summary>
    private static bool IsIntervalRule(PlanSchedule schedule)
        => schedule.Mode == "recurring"
           && string.Equals(schedule.Repeat?.Rule, "interval", StringComparison.OrdinalIgnoreCase);

    private static IntervalRule ResolveInterval(PlanRepeat repeat)
    {
        var firstRunAt = repeat.FirstRunAt
                         ?? throw new InvalidOperationException("An interval schedule needs a first trigger.");
        var windowEnd = repeat.WindowEnd
                        ?? throw new InvalidOperationException("An interval schedule needs a window end.");
        // A zero or negative interval would divide by zero or loop forever in the grid arithmetic.
        if (repeat.IntervalMinutes is not { } minutes || minutes <= 0)
        {
            throw new InvalidOperationException("An interval schedule needs a positive interval in minutes.");
        }

        return new IntervalRule(firstRunAt, windowEnd, TimeSpan.FromMinutes(minutes));
    }

    /// <summary>
    /// The first trigger strictly after <paramref name="after"/>, or <c>null</c>
    /// past the window. The trigger grid is anchored on the first trigger and
    /// never on a run's finish time, so a slow run only ever skips grid points.
    /// </summary>
    private static DateTimeOffset? GetNextInterval(IntervalRule rule, DateTimeOffset after)
    {
        if (after < rule.FirstRunAt)
        {
            // An anchor past the window end means the schedule never fires at all.
            return rule.FirstRunAt <= rule.WindowEnd ? rule.FirstRunAt.ToUniversalTime() : null;
        }

        // Integer division floors, and the +1 moves strictly past after. For example, first 09:00,
        // every 30 minutes, after 10:10: 70/30 = 2, plus 1 gives step 3, which is 10:30. When
        // after is exactly 10:00 the result is 10:30, not 10:00.
        var stepsToMove = ((after - rule.FirstRunAt).Ticks / rule.Every.Ticks) + 1L;
        var candidate = rule.FirstRunAt + TimeSpan.FromTicks(stepsToMove * rule.Every.Ticks);
        return candidate <= rule.WindowEnd ? candidate.ToUniversalTime() : null;
    }

    private static IReadOnlyList<DateTimeOffset> GetIntervalOccurrences(
        IntervalRule rule,
        DateTimeOffset rangeStart,
        DateTimeOffset rangeEnd)
    {
        // Steps are always counted from FirstRunAt, never from rangeStart, so the listed times
        // stay on the same grid that GetNextInterval uses.
        var anchor = rangeStart > rule.FirstRunAt ? rangeStart : rule.FirstRunAt;
        var every = rule.Every.Ticks;
        // This is ceiling division, so a range starting exactly on a grid point includes it. For
        // example, anchor 10:00 with first 09:00 and every 30 minutes gives (60+29)/30 = 2, which
        // is 10:00. It is zero when the anchor is the first trigger itself.
        var step = ((anchor - rule.FirstRunAt).Ticks + every - 1L) / every;

        var occurrences = new List<DateTimeOffset>();
        while (true)
        {
            var candidate = rule.FirstRunAt + TimeSpan.FromTicks(step * every);
            // WindowEnd is inclusive but rangeEnd is exclusive, which matches the half-open range
            // in the summary.
            if (candidate >= rangeEnd || candidate > rule.WindowEnd)
            {
                break;
            }

            occurrences.Add(candidate.ToUniversalTime());
            step++;
        }

        return occurrences;
    }

    private static Recurrence ResolveRecurrence(PlanSchedule schedule)
    {
        var timeZone = ResolveTimeZone(schedule.TimeZone);
        var startDate = ParseDate(schedule.StartDate, nameof(schedule.StartDate));
        var endDate = ParseDate(schedule.EndDate, nameof(schedule.EndDate));
        // TimeOfDay must be exactly HH:mm in 24-hour form; any other shape throws FormatException.
        var timeOfDay = TimeOnly.ParseExact(
            schedule.TimeOfDay ?? throw new ArgumentException("A recurring schedule needs a time of day.", nameof(schedule)),
            TimeFormat,
            CultureInfo.InvariantCulture);
        var weekdays = ResolveWeekdays(schedule.Repeat);

        return new Recurrence(timeZone, startDate, endDate, timeOfDay, weekdays);
    }

    private static DateOnly ParseDate(string? value, string paramName)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            throw new ArgumentException($"A recurring schedule needs {paramName}.", paramName);
        }

        // ParseExact with the invariant culture accepts only yyyy-MM-dd, whatever the machine's
        // locale.
        return DateOnly.ParseExact(value, DateFormat, CultureInfo.InvariantCulture);
    }

    private static HashSet<DayOfWeek> ResolveWeekdays(PlanRepeat? repeat)
    {
        if (repeat is null)
        {
            // A recurring schedule with no repeat gets an empty weekday set, so it yields no
            // occurrences.
            return new HashSet<DayOfWeek>();
        }

        if (string.Equals(repeat.Rule, "daily", StringComparison.OrdinalIgnoreCase))
        {
            // Every weekday is included, which is what makes the daily rule fire every day.
            return new HashSet<DayOfWeek>(Enum.GetValues<DayOfWeek>());
        }

        if (!string.Equals(repeat.Rule, "weekly", StringComparison.OrdinalIgnoreCase))
        {
            throw new ArgumentException($"Unsupported repeat rule '{repeat.Rule}'.", nameof(repeat));
        }

        var weekdays = new HashSet<DayOfWeek>();
        // Names that don't parse are silently dropped. An empty result makes the schedule return
        // no occurrences instead of throwing.
        foreach (var value in repeat.Weekdays)
        {
            if (Enum.TryParse<DayOfWeek>(value, ignoreCase: true, out var weekday))
            {
                weekdays.Add(weekday);
            }
        }

        return weekdays;
    }

    /// <summary>
    /// Resolves a local wall-clock time to UTC. An instant the zone skips over
    /// (the spring transition) fires once at the first valid time after the gap;
    /// an instant it repeats (the autumn transition) fires on the later offset.
    /// </summary>
    private static DateTimeOffset ToUtc(DateTime localTime, TimeZoneInfo timeZone)
    {
        // IsInvalidTime and the ambiguity checks read the value as local to timeZone only when its
        // Kind is Unspecified.
        var unspecified = DateTime.SpecifyKind(localTime, DateTimeKind.Unspecified);

        if (timeZone.IsInvalidTime(unspecified))
        {
            // The offsets a day before and a day after stand for the standard and shifted sides of
            // the gap. This assumes no second transition falls within a day of it.
            var beforeOffset = OffsetAt(timeZone, unspecified.AddDays(-1));
            var afterOffset = OffsetAt(timeZone, unspecified.AddDays(1));
            // Subtracting the later offset gives the earliest UTC instant the wall time could map
            // to. The search then walks minute by minute until the zone reports the post-gap
            // offset, which is the first valid instant.
            var probeStart = new DateTimeOffset(unspecified - afterOffset, TimeSpan.Zero);
            var lastRepresentable = new DateTimeOffset(unspecified - beforeOffset, TimeSpan.Zero);

            for (var probe = probeStart; probe <= lastRepresentable; probe = probe.AddMinutes(1))
            {
                if (timeZone.GetUtcOffset(probe) == afterOffset)
                {
                    return probe;
                }
            }

            // This is reached only if no probed minute carried the post-gap offset.
            return lastRepresentable;
        }

        if (timeZone.IsAmbiguousTime(unspecified))
        {
            // Max picks the larger offset, which is the earlier UTC instant. For zones east of UTC
            // that is the first of the two repeated wall times.
            var offset = timeZone.GetAmbiguousTimeOffsets(unspecified).Max();
            return new DateTimeOffset(unspecified - offset, TimeSpan.Zero);
        }

        return new DateTimeOffset(TimeZoneInfo.ConvertTimeToUtc(unspecified, timeZone), TimeSpan.Zero);
    }

    private static TimeSpan OffsetAt(TimeZoneInfo timeZone, DateTime approximateLocal)
        => timeZone.GetUtcOffset(new DateTimeOffset(approximateLocal, TimeSpan.Zero));

    private readonly record struct IntervalRule(DateTimeOffset FirstRunAt, DateTimeOffset WindowEnd, TimeSpan Every);

    private readonly record struct Recurrence(
        TimeZoneInfo TimeZone,
        DateOnly StartDate,
        DateOnly EndDate,
        TimeOnly TimeOfDay,
        HashSet<DayOfWeek> Weekdays);
}

/// <summary>
/// One scheduled plan the quota phase handed out for execution, with the
/// occurrence it stands for and — when the confirmation window elapsed with no
/// prompt pending — the reason the confirmation step could not be required.
/// </summary>
public sealed record ClaimedRun(
    ScheduledPlan Plan,
    DateTimeOffset OccurrenceAt,
    string? ConfirmationSkippedReason = null);

/// <summary>
/// Everything one quota-reset phase produced: the runs the caller then executes
/// through its ordinary execution path, and the unique projects touched.
/// </summary>
public sealed record QuotaClaimResult(
    IReadOnlyList<ClaimedRun> Runs,
    IReadOnlySet<Guid> ChangedProjectIds);
