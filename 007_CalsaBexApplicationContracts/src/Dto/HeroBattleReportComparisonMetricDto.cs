namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class HeroBattleReportComparisonMetricDto
{
    [Id(0)] public string Previous { get; set; } = string.Empty;
    [Id(1)] public long Delta { get; set; }
}
