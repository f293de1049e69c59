namespace CalsaBex.Application.Contracts.Dto;

/// <summary>
/// Usage of one client (agent CLI) within a period.
/// </summary>
[GenerateSerializer]
public class TokenMonitorPeriodClientDto
{
    [Id(0)] public string Client { get; set; } = string.Empty;
    [Id(1)] public long Tokens { get; set; }
    [Id(2)] public decimal CostUsd { get; set; }
}
