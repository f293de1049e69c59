/*
 * Defines two Orleans-serializable data carriers for token throughput: a summary with per-minute
 * rates and running totals, and a point-in-time snapshot of token counts. Both carry regular and
 * cache input counts alongside the overall input figure.
 */
using System;

namespace CalsaBex.Application.Contracts.Dto;

/// <summary>
/// Token throughput metrics DTO
/// </summary>
[global::Orleans.GenerateSerializer]
public class TokenThroughputDto
{
    /// <summary>
    /// Orleans serializes fields by these Id numbers, so each must stay unique within the class and
    /// unchanged once data is exchanged.
    /// </summary>
    [global::Orleans.Id(0)]
    public int InputTokensPerMinute { get; set; }
    
    [global::Orleans.Id(1)]
    public int OutputTokensPerMinute { get; set; }
    
    /// <summary>
    /// Running totals use long because they accumulate beyond int range, unlike the per-minute
    /// rates.
    /// </summary>
    [global::Orleans.Id(2)]
    public long TotalInputTokens { get; set; }
    
    [global::Orleans.Id(3)]
    public long TotalOutputTokens { get; set; }
    
    [global::Orleans.Id(4)]
    public DateTime LastUpdated { get; set; }
    
    [global::Orleans.Id(5)]
    public int RegularInputTokensPerMinute { get; set; }
    
    [global::Orleans.Id(6)]
    public int CacheInputTokensPerMinute { get; set; }
    
    [global::Orleans.Id(7)]
    public long TotalRegularInputTokens { get; set; }
    
    [global::Orleans.Id(8)]
    public long TotalCacheInputTokens { get; set; }
}

/// <summary>
/// Snapshot of token throughput at a specific point in time
/// </summary>
[global::Orleans.GenerateSerializer]
public class TokenThroughputSnapshot
{
    /// <summary>
    /// Id numbering restarts at zero because each class has its own field numbering.
    /// </summary>
    [global::Orleans.Id(0)]
    public DateTime Timestamp { get; set; }
    [global::Orleans.Id(1)]
    public int InputTokens { get; set; }
    [global::Orleans.Id(2)]
    public int OutputTokens { get; set; }
    [global::Orleans.Id(3)]
    public int RegularInputTokens { get; set; }
    [global::Orleans.Id(4)]
    public int CacheInputTokens { get; set; }
}
