using System;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class TokenMonitorPeriodsDto
{
    [Id(0)] public string Today { get; set; } = string.Empty;
    [Id(1)] public string? Month { get; set; }
    [Id(2)] public DateTime? AllTime { get; set; }
}
