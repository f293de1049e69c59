namespace CalsaBex.Application.Contracts.Dto;

/// <summary>
/// The usage of one period (day, month ...) within a history sample.
/// </summary>
public class TokenMonitorHistoryPeriodDto
{
    public string Period { get; set; } = string.Empty;
    public long TotalTokens { get; set; }
    public decimal CostUsd { get; set; }
    public long? CacheReadTokens { get; set; }
    public long? CacheWriteTokens { get; set; }
    public long? OutputTokens { get; set; }
    public long? TimedTokens { get; set; }
    public long? TimedOutputTokens { get; set; }
    public long? TimedDurationMs { get; set; }
}
