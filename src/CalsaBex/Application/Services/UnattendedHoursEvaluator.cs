/*
 * Reports whether a UTC instant lies in the unattended window by converting it to the configured
 * zone and comparing its local time of day with the start and end.
 */
using System;

namespace CalsaBex.Application.Services;

public static class UnattendedHoursEvaluator
{
    public static bool IsInside(UnattendedHoursSettings settings, DateTimeOffset instantUtc)
    {
        ArgumentNullException.ThrowIfNull(settings);
        if (!settings.Enabled
            || settings.TimeZone is null
            || settings.StartTime is not { } start
            || settings.EndTime is not { } end
            || start == end)
        {
            return false;
        }

        var localTime = TimeOnly.FromDateTime(TimeZoneInfo
            .ConvertTime(instantUtc, settings.TimeZone)
            .DateTime);

        // A window that wraps midnight, such as 23:00 to 08:00, includes 23:30 and 07:59 but not
        // 08:00.
        return start < end
            ? localTime >= start && localTime < end
            : localTime >= start || localTime < end;
    }
}
