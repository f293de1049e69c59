/*
 * Describes one provider's limits: its name and status string, an optional plan label and update
 * time, its quota windows, an optional dollar balance and optional reset credits.
 */
using System;
using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class TokenMonitorLimitProviderDto
{
    [Id(0)] public string Provider { get; set; } = string.Empty;
    [Id(1)] public string Status { get; set; } = string.Empty;
    [Id(2)] public string? PlanLabel { get; set; }
    [Id(3)] public DateTimeOffset? UpdatedAtUtc { get; set; }
    [Id(4)] public List<TokenMonitorLimitWindowDto> Windows { get; set; } = [];
    [Id(5)] public decimal? BalanceUsd { get; set; }
    [Id(6)] public TokenMonitorResetCreditsDto? ResetCredits { get; set; }
}
