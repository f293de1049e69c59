/*
 * One compared metric: its previous value and the change, both held as long.
 */
namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class HeroBattleReportComparisonMetricDto
{
    [Id(0)] public long Previous { get; set; }
    [Id(1)] public long Delta { get; set; }
}
