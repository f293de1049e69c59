using System;

namespace CalsaBex.Application.Contracts.Dto;

/// <summary>
/// One quota window of a provider (e.g. five hours or a week); every number is optional because
/// providers report different subsets.
/// </summary>
[GenerateSerializer]
public class TokenMonitorLimitWindowDto
{
    [Id(0)] public string Kind { get; set; } = string.Empty;
    [Id(1)] public string? Label { get; set; }
    [Id(2)] public double? UsedPercent { get; set; }
    [Id(3)] public double? RemainingPercent { get; set; }
    [Id(4)] public double? Used { get; set; }
    [Id(5)] public double? Limit { get; set; }
    [Id(6)] public double? Remaining { get; set; }
    [Id(7)] public string? Currency { get; set; }
    [Id(8)] public DateTimeOffset? ResetsAtUtc { get; set; }
    [Id(9)] public int? WindowMinutes { get; set; }
    [Id(10)] public string? ResetDescription { get; set; }
    [Id(11)] public bool? MeterVisible { get; set; }
}
