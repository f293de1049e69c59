/*
 * Turns the stored unattended-hours DTO into typed settings. Blank times fall back to 23:00 and
 * 08:00, and a blank time zone falls back to the server's own zone. Text that does not parse
 * becomes null rather than an error. Times must be exact two-digit 24-hour HH:mm values. Time
 * zones are looked up by system id, and lookup failures are reported through a bool.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using CalsaBex.Application.Contracts.Dto;

namespace CalsaBex.Application.Services;

public sealed record UnattendedHoursSettings(
    bool Enabled,
    TimeOnly? StartTime,
    TimeOnly? EndTime,
    TimeZoneInfo? TimeZone)
{
    /// <summary>
    /// Every field is null or false here, so IsInside returns false for it.
    /// </summary>
    public static UnattendedHoursSettings Off { get; } = new(false, null, null, null);
}

public static class UnattendedHoursRules
{
    public const string DefaultStartTime = "23:00";
    public const string DefaultEndTime = "08:00";
    public const string SkipReason = "unattendedHours";
    /// <summary>
    /// Accepts only 00:00 through 23:59; 7:30, 24:00 and 23:60 all fail, so the ParseExact in
    /// TryParseTime never sees an invalid value.
    /// </summary>
    private static readonly Regex TimePattern = new(@"^([01]\d|2[0-3]):[0-5]\d$", RegexOptions.CultureInvariant);

    public static bool IsValidTime(string? value)
    {
        return value is not null && TimePattern.IsMatch(value);
    }

    public static TimeOnly? TryParseTime(string? value)
    {
        return IsValidTime(value)
            ? TimeOnly.ParseExact(value!, "HH:mm", CultureInfo.InvariantCulture)
            : null;
    }

    public static bool TryFindTimeZone(string? id, out TimeZoneInfo timeZone)
    {
        // The out value is Utc whenever false is returned; Read discards it in that case.
        timeZone = TimeZoneInfo.Utc;
        if (string.IsNullOrWhiteSpace(id))
        {
            return false;
        }

        try
        {
            timeZone = TimeZoneInfo.FindSystemTimeZoneById(id.Trim());
            return true;
        }
        catch (Exception exception) when (exception is TimeZoneNotFoundException or InvalidTimeZoneException)
        {
            return false;
        }
    }

    public static string ResolveServerTimeZoneId()
    {
        var localId = TimeZoneInfo.Local.Id;
        // A Windows id is mapped to its IANA form; an id with no mapping, such as one that is
        // already IANA, is returned unchanged.
        return TimeZoneInfo.TryConvertWindowsIdToIanaId(localId, out var ianaId) ? ianaId : localId;
    }

    public static string ResolveEffectiveTimeZoneId(FrontendConfigUnattendedHoursDto settings)
    {
        return string.IsNullOrWhiteSpace(settings.TimeZone)
            ? ResolveServerTimeZoneId()
            : settings.TimeZone.Trim();
    }

    public static UnattendedHoursSettings Read(FrontendConfigUnattendedHoursDto? stored)
    {
        if (stored is null)
        {
            return UnattendedHoursSettings.Off;
        }

        // Only blank text is defaulted. Invalid text such as "25:00" becomes a null time, and a
        // null time keeps IsInside false.
        var startText = string.IsNullOrWhiteSpace(stored.StartTime) ? DefaultStartTime : stored.StartTime.Trim();
        var endText = string.IsNullOrWhiteSpace(stored.EndTime) ? DefaultEndTime : stored.EndTime.Trim();
        var timeZoneId = ResolveEffectiveTimeZoneId(stored);
        return new UnattendedHoursSettings(
            stored.Enabled,
            TryParseTime(startText),
            TryParseTime(endText),
            TryFindTimeZone(timeZoneId, out var timeZone) ? timeZone : null);
    }
}
