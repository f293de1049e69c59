/*
 * Three Orleans-serializable shapes for token usage: a throughput summary with per-minute rates
 * and running totals, a per-session consumption report, and a timestamped snapshot of counts. Each
 * carries input tokens both as one figure and as separate regular and cache counts.
 */
using System;
using Orleans;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
[Alias("CalsaBex.Application.Contracts.Dto.TokenThroughputDto")]
public class TokenThroughputDto
{
    /// <summary>
    /// Each [Id] number, not the property order, marks its field in serialized data, so existing
    /// numbers must stay fixed.
    /// </summary>
    [Id(0)] public required int InputTokensPerMinute { get; set; }
    [Id(1)] public required int OutputTokensPerMinute { get; set; }
    /// <summary>
    /// Running totals are long while the per-minute rates are int.
    /// </summary>
    [Id(2)] public required long TotalInputTokens { get; set; }
    [Id(3)] public required long TotalOutputTokens { get; set; }
    [Id(4)] public DateTime LastUpdated { get; set; }
    [Id(5)] public required int RegularInputTokensPerMinute { get; set; }
    [Id(6)] public required int CacheInputTokensPerMinute { get; set; }
    [Id(7)] public required long TotalRegularInputTokens { get; set; }
    [Id(8)] public required long TotalCacheInputTokens { get; set; }
}

[GenerateSerializer]
[Alias("CalsaBex.Application.Contracts.Dto.TokenConsumptionReport")]
public class TokenConsumptionReport
{
    [Id(0)] public required string SessionId { get; set; }
    [Id(1)] public required int InputTokens { get; set; }
    [Id(2)] public required int OutputTokens { get; set; }
    [Id(3)] public DateTime Timestamp { get; set; }
    /// <summary>
    /// Unlike the other counts in this file, the regular and cache split here is not required and
    /// defaults to zero.
    /// </summary>
    [Id(4)] public int RegularInputTokens { get; set; }
    [Id(5)] public int CacheInputTokens { get; set; }
}

[GenerateSerializer]
[Alias("CalsaBex.Application.Contracts.Dto.TokenThroughputSnapshot")]
public class TokenThroughputSnapshot
{
    [Id(0)] public DateTime Timestamp { get; set; }
    [Id(1)] public required int InputTokens { get; set; }
    [Id(2)] public required int OutputTokens { get; set; }
    [Id(3)] public required int RegularInputTokens { get; set; }
    [Id(4)] public required int CacheInputTokens { get; set; }
}
