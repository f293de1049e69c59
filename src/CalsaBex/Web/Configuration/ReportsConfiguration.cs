namespace CalsaBex.Web.Configuration;

/// <summary>
/// Configuration settings for reports caching
/// </summary>
public class ReportsConfiguration
{
    /// <summary>
    /// Cache time-to-live in seconds. Default is 86400 (24 hours)
    /// </summary>
    public int CacheTtlSeconds { get; set; } = 86400;

    /// <summary>
    /// Enable or disable caching. Default is true
    /// </summary>
    public bool EnableCache { get; set; } = true;

    /// <summary>
    /// Efficiency score calculation weights configuration
    /// </summary>
    public EfficiencyWeightsConfiguration? EfficiencyWeights { get; set; }
}

/// <summary>
/// Configuration for efficiency score calculation weights
/// </summary>
public class EfficiencyWeightsConfiguration
{
    /// <summary>
    /// Weight multiplier for session count. Default is 10 (highest)
    /// </summary>
    public int SessionWeight { get; set; } = 10;

    /// <summary>
    /// Weight multiplier for total rounds. Default is 1 (lowest)
    /// </summary>
    public int RoundWeight { get; set; } = 1;

    /// <summary>
    /// Weight multiplier for tool calls. Default is 5
    /// </summary>
    public int ToolCallWeight { get; set; } = 5;

    /// <summary>
    /// Weight multiplier for code blocks. Default is 3
    /// </summary>
    public int CodeBlockWeight { get; set; } = 3;

    /// <summary>
    /// Activity level multiplier for high activity (rounds >= 50). Default is 1.2
    /// </summary>
    public double HighActivityMultiplier { get; set; } = 1.2;

    /// <summary>
    /// Activity level multiplier for medium activity (rounds >= 20). Default is 1.0
    /// </summary>
    public double MediumActivityMultiplier { get; set; } = 1.0;

    /// <summary>
    /// Activity level multiplier for low activity. Default is 0.8
    /// </summary>
    public double LowActivityMultiplier { get; set; } = 0.8;

    /// <summary>
    /// Normalization divisor. Default is 100
    /// </summary>
    public double NormalizationDivisor { get; set; } = 100.0;
}
