/*
 * Groups usage for today, the month and all time; any of the three may be null.
 */
namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class TokenMonitorPeriodsDto
{
    [Id(0)] public TokenMonitorPeriodDto? Today { get; set; }
    [Id(1)] public TokenMonitorPeriodDto? Month { get; set; }
    [Id(2)] public TokenMonitorPeriodDto? AllTime { get; set; }
}
