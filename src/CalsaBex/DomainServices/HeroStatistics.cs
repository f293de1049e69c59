/*
 * Token and timing statistics for hero executions: one record per execution, plus a mutable daily
 * aggregate per hero. Each type derives its own token total from the four token fields.
 */
using System;
using System.ComponentModel.DataAnnotations;
using CalsaBex.Models;

namespace CalsaBex.DomainServices;

public record HeroExecutionStatistic
{
    public required string ExecutionMessageId { get; init; }
    public string HeroId { get; init; }
    public int ToolCallCount { get; init; }
    public int InputTokens { get; init; }
    public int CacheInputTokens { get; init; }
    public int OutputTokens { get; init; }
    public int CacheOutputTokens { get; init; }
    public long TotalDurationMs { get; init; }
    public string Provider { get; init; }
    public string Model { get; init; }
    public DateTime CreatedAtUtc { get; init; }
    public DateTime CompletedAtUtc { get; init; }
    /// <summary>
    /// Each int is clamped at zero and widened to long, so a negative count adds nothing and large
    /// values cannot overflow int: inputs 100, -5, 50 and 0 give 150.
    /// </summary>
    public long TotalTokens => Math.Max(0L, InputTokens) + Math.Max(0L, CacheInputTokens) + Math.Max(0L, OutputTokens) + Math.Max(0L, CacheOutputTokens);
}

public class HeroDailyExecutionStats
{
    public string HeroId { get; set; } = string.Empty;
    public int ExecutionCount { get; set; }
    public int ToolCallCount { get; set; }
    public long InputTokens { get; set; }
    public long CacheInputTokens { get; set; }
    public long OutputTokens { get; set; }
    public long CacheOutputTokens { get; set; }
    /// <summary>
    /// Unlike the per-execution total, this adds the four fields with no clamp at zero.
    /// </summary>
    public long TotalTokens => InputTokens + CacheInputTokens + OutputTokens + CacheOutputTokens;
    public long TotalDurationMs { get; set; }
    public DateTime? LastCompletedAtUtc { get; set; }
}
