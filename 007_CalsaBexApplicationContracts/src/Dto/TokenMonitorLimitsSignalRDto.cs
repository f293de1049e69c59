using System;
using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.Dto;

/// <summary>
/// The SignalR form of TokenMonitorLimitsDto, field for field.
/// </summary>
[GenerateSerializer]
public class TokenMonitorLimitsSignalRDto
{
    [Id(0)] public DateTimeOffset? UpdatedAtUtc { get; set; }
    [Id(1)] public int? RefreshMs { get; set; }
    [Id(2)] public List<TokenMonitorLimitProviderSignalRDto> Providers { get; set; } = [];
}
