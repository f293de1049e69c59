using System;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class TokenMonitorResetCreditsSignalRDto
{
    [Id(0)] public int AvailableCount { get; set; }
    [Id(1)] public DateTime? NextExpiresAtUtc { get; set; }
    [Id(2)] public DateTime? ExpirationsUtc { get; set; }
}
