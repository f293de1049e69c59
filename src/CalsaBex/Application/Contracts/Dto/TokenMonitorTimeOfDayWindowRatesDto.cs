/*
 * Gives usage rates for one provider quota window, identified by Provider and Kind: an optional
 * current rate in percent per hour and a rate for each named period.
 */
using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class TokenMonitorTimeOfDayWindowRatesDto
{
    [Id(0)] public string Provider { get; set; } = string.Empty;
    [Id(1)] public string Kind { get; set; } = string.Empty;
    [Id(2)] public double? CurrentRatePercentPerHour { get; set; }
    [Id(3)] public List<TokenMonitorTimeOfDayPeriodRateDto> PeriodRates { get; set; } = [];
}
