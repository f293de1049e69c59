/*
 * Bundles time-of-day rate data generated at one moment: the current period name, the lookback
 * length in days, the period definitions, and the rates per quota window.
 */
using System;
using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class TokenMonitorTimeOfDayRatesDto
{
    [Id(0)] public DateTimeOffset GeneratedAtUtc { get; set; }
    [Id(1)] public string CurrentPeriod { get; set; } = string.Empty;
    [Id(2)] public int LookbackDays { get; set; }
    [Id(3)] public IReadOnlyList<TokenMonitorTimeOfDayPeriodDto> Periods { get; set; } = [];
    [Id(4)] public List<TokenMonitorTimeOfDayWindowRatesDto> Windows { get; set; } = [];
}
