/*
 * Gives, for one named time-of-day period, its count of active hours and an optional average rate
 * in percent per hour.
 */
namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class TokenMonitorTimeOfDayPeriodRateDto
{
    [Id(0)] public string Period { get; set; } = string.Empty;
    [Id(1)] public int ActiveHours { get; set; }
    [Id(2)] public double? AverageRatePercentPerHour { get; set; }
}
