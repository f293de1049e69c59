/*
 * Merges items from one or more configured RSS or Atom feeds into one newest-first list, cached in
 * memory separately for each item limit. GetFeedItemsAsync collects distinct URLs, fetches every
 * feed concurrently and parses each into at most the limit. It then removes duplicates across
 * feeds by link (or by title plus date), sorts by publish date and trims to the limit. A feed that
 * fails contributes the shared FailedBatch instance, whose presence keeps that merge out of the
 * cache.
 */
using System.Net.Http;
using System.Xml;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.Application.Options;

namespace CalsaBex.Application.Services;

public class RssFeedService : IRssFeedService
{
    private readonly IOptions<RssFeedOptions> _options;
    private readonly IMemoryCache _cache;
    private readonly ILogger<RssFeedService> _logger;
    private readonly HttpClient _httpClient;
    /// <summary>
    /// Combined with the item limit, so limits of 5 and 10 are cached under separate keys,
    /// "RssFeed_Items:5" and "RssFeed_Items:10".
    /// </summary>
    private const string CacheKeyPrefix = "RssFeed_Items";
    // Shared empty batch returned by a feed that could not be fetched or parsed.
    private static readonly List<RssFeedItemDto> FailedBatch = new();

    public RssFeedService(
        IOptions<RssFeedOptions> options,
        IMemoryCache cache,
        ILogger<RssFeedService> logger,
        IHttpClientFactory httpClientFactory)
    {
        _options = options;
        _cache = cache;
        _logger = logger;
        // One unnamed client is created here and reused for every feed request this instance
        // makes.
        _httpClient = httpClientFactory.CreateClient();
    }

    public async Task<RssFeedResponseDto> GetFeedItemsAsync(int? maxItems = null, CancellationToken cancellationToken = default)
    {
        var maxItemsToFetch = maxItems ?? _options.Value.MaxItems;
        var cacheKey = $"{CacheKeyPrefix}:{maxItemsToFetch}";

        if (_cache.TryGetValue(cacheKey, out RssFeedResponseDto? cachedResponse))
        {
            _logger.LogInformation("Returning cached RSS feed items");
            return cachedResponse!;
        }

        try
        {
            var feedUrls = GetConfiguredFeedUrls();
            if (feedUrls.Count == 0)
            {
                _logger.LogWarning("No RSS feed URLs configured");
                return CreateEmptyResponse();
            }

            _logger.LogInformation(
                "Fetching RSS feed items from {FeedCount} configured feeds",
                feedUrls.Count);

            // FetchFeedItemsAsync catches its own exceptions and returns FailedBatch, so one
            // failing feed does not fault WhenAll; the other feeds' items are still merged.
            var itemBatches = await Task.WhenAll(
                feedUrls.Select(feedUrl => FetchFeedItemsAsync(feedUrl, maxItemsToFetch, cancellationToken)));

            // Identities are compared case-insensitively, and within each group the copy with the
            // latest PublishDate wins. The merged list is then sorted newest first and cut to the
            // limit.
            var orderedItems = itemBatches
                .SelectMany(result => result)
                .GroupBy(item => BuildItemIdentity(item), StringComparer.OrdinalIgnoreCase)
                .Select(group => group.OrderByDescending(item => item.PublishDate).First())
                .OrderByDescending(item => item.PublishDate)
                .Take(maxItemsToFetch)
                .ToList();

            var responseDto = new RssFeedResponseDto
            {
                Items = orderedItems,
                LastUpdated = DateTime.UtcNow
            };

            // Only merges in which every feed succeeded are cached; the empty responses from the
            // paths above are rebuilt on every call.
            var cacheDuration = TimeSpan.FromHours(_options.Value.CacheDurationHours);
            // The test compares references, so a feed that parsed successfully but had no items
            // returns a new empty list and still counts as a success.
            if (!itemBatches.Any(batch => ReferenceEquals(batch, FailedBatch)))
            {
                _cache.Set(cacheKey, responseDto, cacheDuration);
            }

            _logger.LogInformation("Successfully fetched and cached {ItemCount} RSS items", orderedItems.Count);
            return responseDto;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error fetching or parsing RSS feed");
            return CreateEmptyResponse();
        }
    }

    /// <summary>
    /// The single FeedUrl comes first, followed by the FeedUrls entries. Blank entries are dropped,
    /// the rest are trimmed, and duplicates that differ only in case keep their first occurrence.
    /// </summary>
    private IReadOnlyList<string> GetConfiguredFeedUrls()
    {
        var configuredUrls = new List<string>();

        if (!string.IsNullOrWhiteSpace(_options.Value.FeedUrl))
        {
            configuredUrls.Add(_options.Value.FeedUrl.Trim());
        }

        if (_options.Value.FeedUrls.Count > 0)
        {
            configuredUrls.AddRange(
                _options.Value.FeedUrls
                    .Where(url => !string.IsNullOrWhiteSpace(url))
                    .Select(url => url.Trim()));
        }

        return configuredUrls
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToArray();
    }

    private async Task<List<RssFeedItemDto>> FetchFeedItemsAsync(
        string feedUrl,
        int maxItems,
        CancellationToken cancellationToken)
    {
        try
        {
            _logger.LogInformation("Fetching RSS feed from {FeedUrl}", feedUrl);

            var response = await _httpClient.GetAsync(feedUrl, cancellationToken);
            // A non-success status throws HttpRequestException, which the first catch below logs
            // before returning FailedBatch.
            response.EnsureSuccessStatusCode();

            var content = await response.Content.ReadAsStringAsync(cancellationToken);
            return ParseRssFeed(content, maxItems);
        }
        catch (HttpRequestException httpEx)
        {
            _logger.LogError(httpEx, "HTTP error fetching RSS feed from {FeedUrl}", feedUrl);
            return FailedBatch;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error fetching or parsing RSS feed from {FeedUrl}", feedUrl);
            return FailedBatch;
        }
    }

    /// <summary>
    /// RSS item elements are searched for anywhere in the document; Atom entries are tried only
    /// when there are none. Items are taken in document order until maxItems is reached, and only
    /// then sorted, so the batch holds the first N items in the document, not the newest N.
    /// Malformed XML returns FailedBatch.
    /// </summary>
    private List<RssFeedItemDto> ParseRssFeed(string xmlContent, int maxItems)
    {
        var feedItems = new List<RssFeedItemDto>();

        try
        {
            var xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(xmlContent);

            var itemNodes = xmlDoc.SelectNodes("//item");
            if (itemNodes != null && itemNodes.Count > 0)
            {
                foreach (XmlNode itemNode in itemNodes)
                {
                    if (itemNode == null)
                    {
                        continue;
                    }

                    if (feedItems.Count >= maxItems)
                    {
                        break;
                    }

                    var titleNode = itemNode.SelectSingleNode("title");
                    var linkNode = itemNode.SelectSingleNode("link");
                    var pubDateNode = itemNode.SelectSingleNode("pubDate");
                    var descriptionNode = itemNode.SelectSingleNode("description");

                    feedItems.Add(new RssFeedItemDto
                    {
                        Title = titleNode?.InnerText ?? string.Empty,
                        Link = linkNode?.InnerText ?? string.Empty,
                        PublishDate = TryParseDateTime(pubDateNode?.InnerText),
                        Description = descriptionNode?.InnerText
                    });
                }
            }
            else
            {
                // Matching on local-name() reaches Atom elements in a default namespace, which a
                // plain element-name XPath would not match without a namespace manager.
                var entryNodes = xmlDoc.SelectNodes("//*[local-name()='entry']");
                if (entryNodes != null)
                {
                    foreach (XmlNode entryNode in entryNodes)
                    {
                        if (entryNode == null)
                        {
                            continue;
                        }

                        if (feedItems.Count >= maxItems)
                        {
                            break;
                        }

                        var titleNode = entryNode.SelectSingleNode("*[local-name()='title']");
                        var linkNode = entryNode.SelectSingleNode("*[local-name()='link']");
                        // Prefers published over updated for the date, and content over summary
                        // for the description.
                        var publishedNode =
                            entryNode.SelectSingleNode("*[local-name()='published']")
                            ?? entryNode.SelectSingleNode("*[local-name()='updated']");
                        var summaryNode =
                            entryNode.SelectSingleNode("*[local-name()='content']")
                            ?? entryNode.SelectSingleNode("*[local-name()='summary']");

                        feedItems.Add(new RssFeedItemDto
                        {
                            Title = titleNode?.InnerText ?? string.Empty,
                            Link = linkNode?.Attributes?["href"]?.Value ?? linkNode?.InnerText ?? string.Empty,
                            PublishDate = TryParseDateTime(publishedNode?.InnerText),
                            Description = summaryNode?.InnerText
                        });
                    }
                }
            }

            return feedItems.OrderByDescending(x => x.PublishDate).ToList();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error parsing RSS feed XML");
            return FailedBatch;
        }
    }

    /// <summary>
    /// Returns DateTime.MinValue for blank or unparsable input, so those items sort after every
    /// dated item. The exact formats are tried in order with a null provider, which uses the
    /// current culture, and AssumeUniversal treats a value with no offset as UTC. General parsing
    /// is the last resort.
    /// </summary>
    private static DateTime TryParseDateTime(string? dateTimeStr)
    {
        if (string.IsNullOrWhiteSpace(dateTimeStr))
        {
            return DateTime.MinValue;
        }

        // Try multiple date formats
        var formats = new[]
        {
            "R",                    // RFC 1123 (Thu, 23 Apr 2026 06:18:08 GMT)
            "yyyy-MM-ddTHH:mm:ssZ", // ISO 8601
            "yyyy-MM-ddTHH:mm:sszzz", // ISO 8601 with offset
            "yyyy-MM-ddTHH:mm:ss.fffZ", // ISO 8601 with milliseconds
            "yyyy-MM-dd"            // Simple date
        };

        foreach (var format in formats)
        {
            if (DateTime.TryParseExact(dateTimeStr, format, null, System.Globalization.DateTimeStyles.AssumeUniversal, out var exactParsed))
            {
                return exactParsed;
            }
        }

        // Fall back to general date parsing
        if (!DateTime.TryParse(dateTimeStr, out var parsed))
        {
            return DateTime.MinValue;
        }

        return parsed;
    }

    /// <summary>
    /// Uses the trimmed link when one exists; otherwise the title joined with the round-trip date.
    /// As a result, undated items with the same title collapse into one.
    /// </summary>
    private static string BuildItemIdentity(RssFeedItemDto item)
    {
        if (!string.IsNullOrWhiteSpace(item.Link))
        {
            return item.Link.Trim();
        }

        return $"{item.Title.Trim()}::{item.PublishDate:O}";
    }

    /// <summary>
    /// A fresh list on each call; these responses are returned but never cached.
    /// </summary>
    private static RssFeedResponseDto CreateEmptyResponse()
    {
        return new RssFeedResponseDto
        {
            Items = new List<RssFeedItemDto>(),
            LastUpdated = DateTime.UtcNow
        };
    }
}
