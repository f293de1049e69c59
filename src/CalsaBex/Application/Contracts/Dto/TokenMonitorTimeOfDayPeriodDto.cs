/*
 * Names a time-of-day period with its start and end hours; nothing in this type limits the hours
 * to a range.
 */
namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class TokenMonitorTimeOfDayPeriodDto
{
    [Id(0)] public string Period { get; set; } = string.Empty;
    [Id(1)] public int StartHour { get; set; }
    [Id(2)] public int EndHour { get; set; }
}
