using System.ComponentModel.DataAnnotations;

namespace CalsaBex.Application.Options;

/// <summary>
/// RSS feed configuration options.
/// </summary>
public class RssFeedOptions
{
    /// <summary>
    /// Configuration section name.
    /// </summary>
    public const string SectionName = "RssFeed";

    /// <summary>
    /// Single RSS feed URL (legacy mode).
    /// </summary>
    public string FeedUrl { get; set; } = string.Empty;

    /// <summary>
    /// Multiple RSS feed URLs for multi-feed mode.
    /// </summary>
    public List<string> FeedUrls { get; set; } = [];

    /// <summary>
    /// Cache duration in hours.
    /// </summary>
    [Range(1, 168)]
    public int CacheDurationHours { get; set; } = 12;

    /// <summary>
    /// Maximum items to fetch per feed.
    /// </summary>
    [Range(1, 200)]
    public int MaxItems { get; set; } = 20;
}
