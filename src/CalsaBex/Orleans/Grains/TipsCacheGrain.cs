using System.Net.Http.Json;
using System.Text.Json;
using CalsaBex.Application.Contracts.Dto;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Orleans.Concurrency;
using Orleans.Runtime;

namespace CalsaBex.Orleans.Grains;

/// <summary>
/// Grain for caching and serving tips from the TallaTia index website.
/// This cache grain fetches fresh tips from the index website on activation
/// and serves locale-specific results from memory.
/// </summary>
[Reentrant]
public sealed class TipsCacheGrain : Grain, ITipsCacheGrain
{
    private IHttpClientFactory _httpClientFactory;
    private IConfiguration _configuration;
    private ILogger<TipsCacheGrain> _logger;

    // Locales supported by the index website
    private static readonly string[] SupportedLocales =
    {
        "zh-CN", "zh-Hant", "en-US", "ja-JP", "ko-KR",
        "de-DE", "fr-FR", "es-ES", "pt-BR", "ru-RU"
    };

    // In-memory locale cache: locale -> TipsResponseDto
    private readonly Dictionary<string, TipsResponseDto> _cache;
    private IGrainTimer? _timer;
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web);

    public TipsCacheGrain(
        IHttpClientFactory httpClientFactory,
        IConfiguration configuration,
        ILogger<TipsCacheGrain> logger)
    {
        _httpClientFactory = httpClientFactory;
        _configuration = configuration;
        _logger = logger;
        _cache = new Dictionary<string, TipsResponseDto>(StringComparer.OrdinalIgnoreCase);
    }

    public override async Task OnActivateAsync(CancellationToken cancellationToken)
    {
        // Primary trigger: setup a periodic refresh based on configuration (default 60 minutes)
        var intervalMinutes = _configuration.GetValue<int?>("Tips:RefreshIntervalMinutes") ?? 60;
        var interval = TimeSpan.FromMinutes(intervalMinutes);

        // Setup a periodic refresh every configured interval
        _timer ??= this.RegisterGrainTimer(
            OnRefreshTimerAsync,
            interval,
            interval);

        // Refresh all locales on activation
        await RefreshAllLocalesAsync();

        await base.OnActivateAsync(cancellationToken);
    }

    /// <summary>
    /// Gets tips for a specific locale. Falls back to zh-CN if the requested locale is not cached.
    /// </summary>
    public Task<TipsResponseDto> GetTipsAsync(string locale)
    {
        // Check requested locale first
        if (_cache.TryGetValue(locale, out var localeTips))
        {
            // Locale lookup ignores case, so "en-us" matches the cached "en-US".
            return Task.FromResult(localeTips);
        }

        // Fall back to zh-CN
        if (_cache.TryGetValue("zh-CN", out var fallbackTips))
        {
            return Task.FromResult(fallbackTips);
        }

        // Return empty response if no cache at all
        return Task.FromResult(new TipsResponseDto
        {
            Locale = locale,
            Tips = new List<TipEntryDto>()
        });
    }

    /// <summary>
    /// Explicitly refreshes the tips cache for all supported locales.
    /// </summary>
    public async Task RefreshAsync()
    {
        await RefreshAllLocalesAsync();
    }

    /// <summary>
    /// Timer callback for periodic refresh.
    /// </summary>
    private Task OnRefreshTimerAsync(CancellationToken cancellationToken)
    {
        return RefreshAllLocalesAsync();
    }

    /// <summary>
    /// Fetches tips for all supported locales from the index website.
    /// </summary>
    private async Task RefreshAllLocalesAsync()
    {
        // Locales are fetched one at a time; because the grain is reentrant, GetTipsAsync can read
        // a cache that is only partly refreshed in the middle of a loop.
        foreach (var locale in SupportedLocales)
        {
            try
            {
                var freshTips = await FetchTipsFromIndexAsync(locale);
                // A null result, meaning an empty or unparsable payload, leaves the previous entry
                // for that locale in place.
                if (freshTips != null)
                {
                    _cache[locale] = freshTips;
                }
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Failed to refresh tips for locale {Locale}, keeping existing cache", locale);
                // Do not clear cache on failure - keep existing content
            }
        }
    }

    /// <summary>
    /// Fetches tips from the index website for a specific locale.
    /// </summary>
    private async Task<TipsResponseDto?> FetchTipsFromIndexAsync(string locale)
    {
        var baseUrl = _configuration["Tips:IndexBaseUrl"] ?? "https://tips-index.example/";
        var url = $"{baseUrl.TrimEnd('/')}/tips-{locale}.json";

        var client = _httpClientFactory.CreateClient();
        try
        {
            // Each call creates its own client, so setting the timeout here affects only this
            // request.
            client.Timeout = TimeSpan.FromSeconds(15);
            var response = await client.GetAsync(url);
            response.EnsureSuccessStatusCode();

            var content = await response.Content.ReadAsStringAsync();
            var result = JsonSerializer.Deserialize<TipsResponseDto>(content, JsonOptions);

            // A payload whose tips list is empty counts as invalid, so it can never replace cached
            // tips.
            if (result?.Tips == null || result.Tips.Count == 0)
            {
                _logger.LogWarning("Tips payload for locale {Locale} is empty or invalid", locale);
                return null;
            }

            return result;
        }
        finally
        {
            client?.Dispose();
        }
    }
}
