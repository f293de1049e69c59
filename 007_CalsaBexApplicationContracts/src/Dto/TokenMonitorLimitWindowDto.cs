using System;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class TokenMonitorLimitWindowDto
{
    [Id(0)] public string Kind { get; set; } = string.Empty;
    [Id(1)] public string Label { get; set; } = string.Empty;
    [Id(2)] public int UsedPercent { get; set; }
    [Id(3)] public int RemainingPercent { get; set; }
    [Id(4)] public string Used { get; set; } = string.Empty;
    [Id(5)] public int Limit { get; set; }
    [Id(6)] public string Remaining { get; set; } = string.Empty;
    [Id(7)] public string Currency { get; set; } = string.Empty;
    [Id(8)] public DateTime? ResetsAtUtc { get; set; }
    [Id(9)] public int WindowMinutes { get; set; }
    [Id(10)] public string ResetDescription { get; set; } = string.Empty;
    [Id(11)] public string MeterVisible { get; set; } = string.Empty;
}
