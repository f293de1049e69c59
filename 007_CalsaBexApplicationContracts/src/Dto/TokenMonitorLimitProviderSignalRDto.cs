using System;
using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class TokenMonitorLimitProviderSignalRDto
{
    [Id(0)] public string Provider { get; set; } = string.Empty;
    [Id(1)] public string Status { get; set; } = string.Empty;
    [Id(2)] public string PlanLabel { get; set; } = string.Empty;
    [Id(3)] public DateTime? UpdatedAtUtc { get; set; }
    [Id(4)] public List<TokenMonitorLimitWindowDto> Windows { get; set; } = [];
    [Id(5)] public string BalanceUsd { get; set; } = string.Empty;
    [Id(6)] public List<string> ResetCredits { get; set; } = [];
}
