/*
 * Reports the server clock and its time zone: current UTC time, zone id, offset, the local date
 * string and the UTC bounds of the current local day.
 */
using System;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class ServerTimeDto
{
    [Id(0)] public DateTime? ServerNowUtc { get; set; }
    [Id(1)] public string TimeZoneId { get; set; } = string.Empty;
    /// <summary>
    /// Whole minutes from UTC; for example, a zone at UTC+5:30 gives 330.
    /// </summary>
    [Id(2)] public int UtcOffsetMinutes { get; set; }
    [Id(3)] public string LocalDate { get; set; } = string.Empty;
    [Id(4)] public DateTime? DayStartUtc { get; set; }
    [Id(5)] public DateTime? NextDayStartUtc { get; set; }
}
