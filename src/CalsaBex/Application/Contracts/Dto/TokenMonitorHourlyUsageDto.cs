namespace CalsaBex.Application.Contracts.Dto;

/// <summary>
/// The tokens and cost rolled up for one hour of the hourly usage chart.
/// </summary>
public class TokenMonitorHourlyUsageDto
{
    public DateTimeOffset HourStartUtc { get; set; }
    public int UtcOffsetMinutes { get; set; }
    public long Tokens { get; set; }
    public decimal CostUsd { get; set; }
    public long? OutputTokens { get; set; }
    public long? CacheReadTokens { get; set; }
    public long? CacheWriteTokens { get; set; }
    public int ObservedSeconds { get; set; }
    public bool Estimated { get; set; }
}
