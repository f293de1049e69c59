/*
 * Groups all providers' limits with a shared update time and an optional refresh interval in
 * milliseconds.
 */
using System;
using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class TokenMonitorLimitsDto
{
    [Id(0)] public DateTimeOffset? UpdatedAtUtc { get; set; }
    [Id(1)] public int? RefreshMs { get; set; }
    [Id(2)] public List<TokenMonitorLimitProviderDto> Providers { get; set; } = [];
}
