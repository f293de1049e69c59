namespace CalsaBex.Application.Contracts.Configuration;

/// <summary>
/// Bound from the "App:QuavazoStatistics" configuration section.
/// </summary>
public class QuavazoStatisticsOptions
{
    public const string DefaultDatabasePath = "./saves/save0/config/quavazo-statistics/quavazo-statistics.db";

    public string DatabasePath { get; set; } = DefaultDatabasePath;

    /// <summary>
    /// The range a report uses when the request names none.
    /// </summary>
    public string DefaultRange { get; set; } = QuavazoStatisticsRange.DefaultRangeKey;

    /// <summary>
    /// Longest range, in hours, that a report may cover; the longest supported range is 7 days.
    /// </summary>
    public int MaxRangeHours { get; set; } = 7 * 24;
}
