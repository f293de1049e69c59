namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class TokenMonitorPeriodsSignalRDto
{
    [Id(0)] public TokenMonitorPeriodSignalRDto? Today { get; set; }
    [Id(1)] public TokenMonitorPeriodSignalRDto? Month { get; set; }
    [Id(2)] public TokenMonitorPeriodSignalRDto? AllTime { get; set; }
}
