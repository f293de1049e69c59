using System;
using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class TokenMonitorLimitsSignalRDto
{
    [Id(0)] public DateTime? UpdatedAtUtc { get; set; }
    [Id(1)] public int RefreshMs { get; set; }
    [Id(2)] public List<TokenMonitorLimitProviderDto> Providers { get; set; } = [];
}
