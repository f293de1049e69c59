/*
 * Holds nullable flags for whether a period reports token components and throughput.
 */
namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class TokenMonitorPeriodCapabilitiesDto
{
    [Id(0)] public bool? TokenComponents { get; set; }
    [Id(1)] public bool? Throughput { get; set; }
}
