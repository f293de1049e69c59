using System.Globalization;

using Vogen;

namespace CalsaBex.Models;

/// <summary>
/// Converts UTC timestamps into calendar days in a market's local timezone and back.
/// </summary>
/// <remarks>
/// The rollover boundary is local midnight, so daily cursors ride that boundary.
/// The local day count advances by exactly one per local midnight.
/// </remarks>
public sealed class LocalDayBoundary
{
    /// <summary>
    /// Invariant culture and a fixed-width year-month-day pattern keep keys sortable as plain
    /// strings and equal across hosts.
    /// </summary>
    private const string DateKeyFormat = "yyyy-MM-dd";
    private readonly TimeZoneInfo _timeZone;

    /// <summary>
    /// Create a boundary from an explicit <see cref="TimeZoneInfo"/>.
    /// </summary>
    public LocalDayBoundary(TimeZoneInfo timeZone)
    {
        // A null zone is rejected here, so every member can use it without a check.
        _timeZone = timeZone ?? throw new ArgumentNullException(nameof(timeZone));
    }

    /// <summary>
    /// Create a boundary from the host <see cref="TimeProvider.LocalTimeZone"/>.
    /// </summary>
    public static LocalDayBoundary FromTimeProvider(TimeProvider timeProvider)
    {
        ArgumentNullException.ThrowIfNull(timeProvider);
        return new LocalDayBoundary(timeProvider.LocalTimeZone);
    }

    /// <summary>
    /// Gets the timezone id used by this boundary.
    /// </summary>
    public string TimeZoneId => _timeZone.Id;

    /// <summary>
    /// Gets the local calendar date containing the UTC instant.
    /// </summary>
    public DateOnly GetLocalDate(DateTime instantUtc)
        => DateOnly.FromDateTime(TimeZoneInfo.ConvertTimeFromUtc(ToUtcKind(instantUtc), _timeZone));

    /// <summary>
    /// Gets the stable calendar day key used by durable read-model cursors.
    /// </summary>
    public string GetDateKey(DateTime instantUtc)
        => FormatDateKey(GetLocalDate(instantUtc));

    /// <summary>
    /// Formats the stable calendar day key used by durable read-model cursors.
    /// </summary>
    public static string FormatDateKey(DateOnly localDate)
        => localDate.ToString(DateKeyFormat, CultureInfo.InvariantCulture);

    /// <summary>
    /// Gets the UTC `[start, nextStart)` range of a local calendar day.
    /// </summary>
    public (DateTime StartUtc, DateTime NextStartUtc) GetDayRangeUtc(DateOnly localDate)
        => (LocalDateStartToUtc(localDate), LocalDateStartToUtc(localDate.AddDays(1)));

    /// <summary>
    /// Gets the UTC start of the local day containing the instant.
    /// </summary>
    public DateTime GetDayStartUtc(DateTime instantUtc)
        => GetDayRangeUtc(GetLocalDate(instantUtc)).StartUtc;

    /// <summary>
    /// Gets the UTC start of the next local day (may be less than 24 hours after today's start across DST).
    /// </summary>
    public DateTime GetNextDayStartUtc(DateTime instantUtc)
        => GetDayRangeUtc(GetLocalDate(instantUtc)).NextStartUtc;

    // Resolve a local calendar date's 00:00 start to a UTC instant.
    // Invalid local times (spring-forward gap) use the offset in force on the previous day.
    // Ambiguous local times use the earlier UTC instant.
    private DateTime LocalDateStartToUtc(DateOnly localDate)
    {
        // Midnight with Kind Unspecified, which the zone checks below treat as a wall-clock time
        // in this zone.
        var localStart = localDate.ToDateTime(TimeOnly.MinValue);

        if (_timeZone.IsInvalidTime(localStart))
        {
            // The zone jumped past `localStart`; the offset of the previous day maps it to the first
            // instant at which the local day has begun.
            var priorOffset = _timeZone.GetUtcOffset(DateTime.SpecifyKind(localStart.AddDays(-1), DateTimeKind.Utc));
            // Shifting by the earlier, smaller offset lands on the instant the clock jumped. For
            // example, a 02:00→03:00 gap at UTC+1 resolves to 01:00 UTC, the first moment of the
            // day.
            return DateTime.SpecifyKind(localStart - priorOffset, DateTimeKind.Utc);
        }

        if (_timeZone.IsAmbiguousTime(localStart))
        {
            // Backward transition (`Fall back`): the same wall-clock `00:00` exists at two UTC instants.
            // The largest offset yields the earlier UTC instant, when the local day first begins.
            var latestOffset = _timeZone.GetAmbiguousTimeOffsets(localStart).Max();
            // Across a fall-back the same wall time exists under both +2 and +1. Subtracting +2
            // gives the earlier UTC instant, so the day's start never skips its first hour.
            return DateTime.SpecifyKind(localStart - latestOffset, DateTimeKind.Utc);
        }

        // For a Kind-unspecified value, GetUtcOffset reads the value as time in this zone, so the
        // offset is the local one in force at midnight.
        var offset = _timeZone.GetUtcOffset(localStart);
        return DateTime.SpecifyKind(localStart - offset, DateTimeKind.Utc);
    }

    /// <summary>
    /// Unspecified values are taken as already UTC rather than local. Local values are converted
    /// using the host zone, which need not be this boundary's zone.
    /// </summary>
    private static DateTime ToUtcKind(DateTime value)
        => value.Kind switch
        {
            DateTimeKind.Utc => value,
            DateTimeKind.Local => value.ToUniversalTime(),
            _ => DateTime.SpecifyKind(value, DateTimeKind.Utc)
        };
}
