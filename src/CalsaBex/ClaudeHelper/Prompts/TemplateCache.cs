using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Microsoft.Extensions.Logging;

namespace CalsaBex.ClaudeHelper.Prompts
{
    /// <summary>
    /// Manages template caching for prompt rendering to improve performance.
    /// </summary>
    public class TemplateCache
    {
        private readonly ILogger<TemplateCache> _logger;
        private readonly ConcurrentDictionary<string, CachedTemplateContent> _templateCache;
        private readonly ConcurrentDictionary<string, int> _hitCounters;
        private readonly ConcurrentDictionary<string, int> _missCounters;
        /// <summary>
        /// The overall totals are longs changed only through Interlocked. Per-key counts are ints
        /// kept in the dictionaries below.
        /// </summary>
        private long _totalHits;
        private long _totalMisses;

        /// <summary>
        /// Initializes a new instance of <see cref="TemplateCache"/>.
        /// </summary>
        public TemplateCache(ILogger<TemplateCache> logger)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            // All three dictionaries compare keys case-insensitively, so "Review:en" and
            // "review:EN" share one entry and the same counters.
            _templateCache = new ConcurrentDictionary<string, CachedTemplateContent>(StringComparer.OrdinalIgnoreCase);
            _hitCounters = new ConcurrentDictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            _missCounters = new ConcurrentDictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Gets or adds cached template content for the specified scenario and locale.
        /// </summary>
        /// <param name="scenario">The prompt scenario.</param>
        /// <param name="locale">The locale.</param>
        /// <param name="templateContent">The template content.</param>
        /// <param name="templatePath">The original template file path.</param>
        /// <returns>The cached or newly stored template content.</returns>
        public string GetOrAdd(string scenario, string locale, string templateContent, string? templatePath = null)
        {
            // Only GetOrAdd checks its arguments. The other lookups build a key from whatever they
            // are given, and a null part is interpolated as empty.
            if (string.IsNullOrWhiteSpace(scenario))
            {
                throw new ArgumentException("Scenario cannot be null or empty.", nameof(scenario));
            }

            if (string.IsNullOrWhiteSpace(locale))
            {
                throw new ArgumentException("Locale cannot be null or empty.", nameof(locale));
            }

            if (string.IsNullOrWhiteSpace(templateContent))
            {
                throw new ArgumentException("Template content cannot be null or empty.", nameof(templateContent));
            }

            // The key has the form "scenario:locale", for example "review:en".
            var cacheKey = GetCacheKey(scenario, locale);

            // Try to get from cache
            if (_templateCache.TryGetValue(cacheKey, out var cachedTemplate))
            {
                // On a hit the supplied templateContent and templatePath are ignored. New content
                // for a cached key only takes effect after an Invalidate.
                Interlocked.Increment(ref _totalHits);
                _hitCounters.AddOrUpdate(cacheKey, 1, (k, v) => v + 1);
                _logger.LogTrace("Cache hit for template: {CacheKey}", cacheKey);
                return cachedTemplate.Content;
            }

            // Cache miss - store template content
            Interlocked.Increment(ref _totalMisses);
            // The lookup and the store are separate steps. Two concurrent misses on one key each
            // count a miss, and the later write is kept.
            _missCounters.AddOrUpdate(cacheKey, 1, (k, v) => v + 1);
            _logger.LogDebug("Cache miss for template: {CacheKey}, storing template content", cacheKey);

            var newCachedTemplate = new CachedTemplateContent
            {
                Content = templateContent,
                TemplatePath = templatePath,
                CachedAt = DateTime.UtcNow
            };

            // The indexer overwrites any entry another thread stored since the lookup.
            _templateCache[cacheKey] = newCachedTemplate;
            _logger.LogTrace("Cached template content: {CacheKey} ({Length} chars)", cacheKey, templateContent.Length);

            return templateContent;
        }

        /// <summary>
        /// Gets cached template content if available.
        /// </summary>
        public string? GetCached(string scenario, string locale)
        {
            // GetCached updates the hit and miss statistics. IsCached below leaves them untouched.
            var cacheKey = GetCacheKey(scenario, locale);

            if (_templateCache.TryGetValue(cacheKey, out var cachedTemplate))
            {
                Interlocked.Increment(ref _totalHits);
                _hitCounters.AddOrUpdate(cacheKey, 1, (k, v) => v + 1);
                _logger.LogTrace("Cache hit for template: {CacheKey}", cacheKey);
                return cachedTemplate.Content;
            }

            Interlocked.Increment(ref _totalMisses);
            _missCounters.AddOrUpdate(cacheKey, 1, (k, v) => v + 1);
            _logger.LogTrace("Cache miss for template: {CacheKey}", cacheKey);
            return null;
        }

        /// <summary>
        /// Checks if the specified scenario and locale is cached.
        /// </summary>
        public bool IsCached(string scenario, string locale)
        {
            var cacheKey = GetCacheKey(scenario, locale);
            return _templateCache.ContainsKey(cacheKey);
        }

        /// <summary>
        /// Removes a specific scenario-locale combination from the cache.
        /// </summary>
        public bool Invalidate(string scenario, string locale)
        {
            var cacheKey = GetCacheKey(scenario, locale);
            // Per-key counters are dropped only when an entry was removed. Misses recorded by
            // GetCached for a key that was never stored remain counted.
            var removed = _templateCache.TryRemove(cacheKey, out _);

            if (removed)
            {
                _hitCounters.TryRemove(cacheKey, out _);
                _missCounters.TryRemove(cacheKey, out _);
                _logger.LogDebug("Invalidated cache for template: {CacheKey}", cacheKey);
            }

            return removed;
        }

        /// <summary>
        /// Removes a specific prompt by ID from the cache.
        /// </summary>
        /// <param name="promptId">The prompt ID to remove.</param>
        /// <returns>True if the prompt was removed, false if not found.</returns>
        public bool Invalidate(string promptId)
        {
            // The promptId is used directly as the cache key, so it only matches an entry whose
            // "scenario:locale" key equals it, ignoring case.
            var removed = _templateCache.TryRemove(promptId, out _);

            if (removed)
            {
                _hitCounters.TryRemove(promptId, out _);
                _missCounters.TryRemove(promptId, out _);
                _logger.LogDebug("Invalidated cache for prompt ID: {PromptId}", promptId);
            }

            return removed;
        }

        /// <summary>
        /// Invalidates all cached templates.
        /// </summary>
        public void InvalidateAll()
        {
            // The count is read before clearing, so entries added concurrently can make the logged
            // number inexact.
            var count = _templateCache.Count;
            _templateCache.Clear();
            _hitCounters.Clear();
            _missCounters.Clear();
            // The totals are reset along with the per-key counters, so the hit rate starts over
            // from zero.
            Interlocked.Exchange(ref _totalHits, 0);
            Interlocked.Exchange(ref _totalMisses, 0);
            _logger.LogInformation("Invalidated all {Count} cached templates", count);
        }

        /// <summary>
        /// Gets cache statistics for monitoring and debugging.
        /// </summary>
        public CacheStatistics GetStatistics()
        {
            var totalHits = Interlocked.Read(ref _totalHits);
            var totalMisses = Interlocked.Read(ref _totalMisses);
            var total = totalHits + totalMisses;

            return new CacheStatistics
            {
                CacheSize = _templateCache.Count,
                TotalHits = totalHits,
                TotalMisses = totalMisses,
                HitRate = total > 0 ? (double)totalHits / total : 0,
                TopHitTemplates = _hitCounters
                    .OrderByDescending(kvp => kvp.Value)
                    .Take(10)
                    .Select(kvp => new TemplateHitInfo { CacheKey = kvp.Key, HitCount = kvp.Value })
                    .ToList()
            };
        }

        /// <summary>
        /// Gets all cached template keys for debugging.
        /// </summary>
        public IEnumerable<CachedTemplateInfo> GetCachedTemplateInfo()
        {
            // The query is lazy, so it reflects the cache and the counters as they are when the
            // caller enumerates it, not when this method is called.
            return _templateCache.Select(kvp => new CachedTemplateInfo
            {
                CacheKey = kvp.Key,
                TemplatePath = kvp.Value.TemplatePath,
                CachedAt = kvp.Value.CachedAt,
                ContentLength = kvp.Value.Content.Length,
                Hits = _hitCounters.TryGetValue(kvp.Key, out var h) ? h : 0,
                Misses = _missCounters.TryGetValue(kvp.Key, out var m) ? m : 0
            });
        }

        private static string GetCacheKey(string scenario, string locale)
        {
            return $"{scenario}:{locale}";
        }
    }

    /// <summary>
    /// Internal representation of cached template content.
    /// </summary>
    internal class CachedTemplateContent
    {
        /// <summary>
        /// Gets or sets the template content.
        /// </summary>
        public string Content { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the original template file path.
        /// </summary>
        public string? TemplatePath { get; set; }

        /// <summary>
        /// Gets or sets when the template was cached.
        /// </summary>
        public DateTime CachedAt { get; set; }
    }

    /// <summary>
    /// Cache statistics for monitoring.
    /// </summary>
    public class CacheStatistics
    {
        /// <summary>
        /// Gets or sets the current cache size.
        /// </summary>
        public int CacheSize { get; set; }

        /// <summary>
        /// Gets or sets the total cache hits.
        /// </summary>
        public long TotalHits { get; set; }

        /// <summary>
        /// Gets or sets the total cache misses.
        /// </summary>
        public long TotalMisses { get; set; }

        /// <summary>
        /// Gets or sets the hit rate.
        /// </summary>
        public double HitRate { get; set; }

        /// <summary>
        /// Gets or sets the most hit templates.
        /// </summary>
        public List<TemplateHitInfo> TopHitTemplates { get; set; } = new();
    }

    /// <summary>
    /// Template hit information.
    /// </summary>
    public class TemplateHitInfo
    {
        /// <summary>
        /// Gets or sets the cache key.
        /// </summary>
        public string CacheKey { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the hit count.
        /// </summary>
        public int HitCount { get; set; }
    }

    /// <summary>
    /// Cached template information for debugging.
    /// </summary>
    public class CachedTemplateInfo
    {
        /// <summary>
        /// Gets or sets the cache key.
        /// </summary>
        public string CacheKey { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the template file path.
        /// </summary>
        public string? TemplatePath { get; set; }

        /// <summary>
        /// Gets or sets when the template was cached.
        /// </summary>
        public DateTime CachedAt { get; set; }

        /// <summary>
        /// Gets or sets the content length.
        /// </summary>
        public int ContentLength { get; set; }

        /// <summary>
        /// Gets or sets the cache hits.
        /// </summary>
        public int Hits { get; set; }

        /// <summary>
        /// Gets or sets the cache misses.
        /// </summary>
        public int Misses { get; set; }
    }
}
