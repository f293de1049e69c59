namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class TokenMonitorPeriodClientSignalRDto
{
    [Id(0)] public string Client { get; set; } = string.Empty;
    [Id(1)] public long Tokens { get; set; }
    [Id(2)] public decimal CostUsd { get; set; }
}
