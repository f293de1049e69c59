/*
 * Maps statistics range keys to durations, with 24h as the default key.
 */
namespace CalsaBex.Application.Contracts;

public static class QuavazoStatisticsRange
{
    public const string OneHour = "1h";
    public const string SixHours = "6h";
    public const string DefaultRangeKey = "24h";
    public const string SevenDays = "7d";

    /// <summary>
    /// Lookups ignore case, so "24H" and "24h" both give 24 hours. Only the four keys above are
    /// present, so a key such as "12h" is not found.
    /// </summary>
    public static readonly IReadOnlyDictionary<string, TimeSpan> SupportedRanges =
        new Dictionary<string, TimeSpan>(StringComparer.OrdinalIgnoreCase)
        {
            [OneHour] = TimeSpan.FromHours(1),
            [SixHours] = TimeSpan.FromHours(6),
            [DefaultRangeKey] = TimeSpan.FromHours(24),
            [SevenDays] = TimeSpan.FromDays(7)
        };
}
