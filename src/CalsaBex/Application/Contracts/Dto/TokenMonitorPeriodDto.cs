using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.Dto;

/// <summary>
/// Usage over one period. TotalTokens and CostUsd are always present; the breakdowns are null when
/// the source did not report them.
/// </summary>
[GenerateSerializer]
public class TokenMonitorPeriodDto
{
    [Id(0)] public long TotalTokens { get; set; }
    [Id(1)] public decimal CostUsd { get; set; }
    [Id(2)] public long? CacheReadTokens { get; set; }
    [Id(3)] public long? CacheWriteTokens { get; set; }
    [Id(4)] public long? OutputTokens { get; set; }
    [Id(5)] public long? TimedTokens { get; set; }
    [Id(6)] public long? TimedOutputTokens { get; set; }
    [Id(7)] public long? TimedDurationMs { get; set; }
    [Id(8)] public TokenMonitorPeriodCapabilitiesDto? Capabilities { get; set; }
    [Id(9)] public IReadOnlyList<TokenMonitorPeriodClientDto> Clients { get; set; } = [];
}
