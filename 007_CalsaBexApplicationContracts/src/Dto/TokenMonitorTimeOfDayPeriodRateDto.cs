namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class TokenMonitorTimeOfDayPeriodRateDto
{
    [Id(0)] public TokenMonitorTimeOfDayPeriodDto Period { get; set; }
    [Id(1)] public int ActiveHours { get; set; }
    [Id(2)] public string? AverageRatePercentPerHour { get; set; }
}
