/*
 * Builds image summary metadata for prompt templates from a static catalog plan and caches each
 * result in a JSON file under the system data directory. Both public methods go through
 * GenerateOrReuseSummaryAsync: it normalizes the metadata, derives a Scenario.Locale id, resolves
 * the plan and hashes every input that shapes the output into a signature. A cached entry with the
 * same id and signature is cloned and re-stamped; otherwise a new summary is built, stored and the
 * whole cache file rewritten. Missing metadata and errors while building become "failed" results
 * instead of exceptions. The work is synchronous and returned as completed tasks.
 */
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.Application.DTOs;
using CalsaBex.ClaudeHelper.Prompts.Models;

namespace CalsaBex.Application.Services;

/// <summary>
/// Prompt image coordinator that resolves cover artwork metadata from a local static library.
/// </summary>
public class PromptImageBatchGenerationCoordinator
{
    private const string CacheDirectoryName = "GeneratedPromptImages";
    private const string CacheFileName = "prompt-image-cache.json";
    /// <summary>
    /// Stamped as Source on every summary this class returns, whether fresh, cached or failed.
    /// </summary>
    private const string DefaultSource = "prompt-static-library";

    private readonly string _cacheFilePath;
    /// <summary>
    /// Serializes file reads and writes within this instance only; the load and the later save are
    /// separate lock sections.
    /// </summary>
    private readonly object _cacheLock = new();
    private readonly JsonSerializerOptions _jsonOptions;
    private readonly ILogger<PromptImageBatchGenerationCoordinator> _logger;

    public PromptImageBatchGenerationCoordinator(
        ILogger<PromptImageBatchGenerationCoordinator> logger,
        IConfiguration configuration)
    {
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        ArgumentNullException.ThrowIfNull(configuration);

        // The directory is created here so later saves only have to write the file.
        var systemDataDirectory = SaveLayoutResolver.EnsureInitialized(configuration, null).ResolveSystemDataPath(CacheDirectoryName);
        Directory.CreateDirectory(systemDataDirectory);

        _cacheFilePath = Path.Combine(systemDataDirectory, CacheFileName);
        _jsonOptions = new JsonSerializerOptions(JsonSerializerDefaults.Web)
        {
            WriteIndented = true
        };
    }

    public async Task<PromptImageSummaryDto> GetImageSummaryAsync(PromptTemplate prompt)
    {
        ArgumentNullException.ThrowIfNull(prompt);

        var result = await GenerateOrReuseSummaryAsync(prompt, false);
        return result.ImageSummary;
    }

    public async Task<PromptImageRefreshItemDto> RefreshPromptAsync(string promptId, PromptTemplate prompt)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(promptId);
        ArgumentNullException.ThrowIfNull(prompt);

        // forceRefresh only adds a Message; a matching signature still returns the cached summary.
        var result = await GenerateOrReuseSummaryAsync(prompt, true);
        // The caller's id replaces the one derived from Scenario and Locale.
        result.PromptId = promptId;
        return result;
    }

    private Task<PromptImageRefreshItemDto> GenerateOrReuseSummaryAsync(PromptTemplate prompt, bool forceRefresh)
    {
        // Returns without a PromptId and without touching the cache.
        if (prompt.Metadata == null)
        {
            return Task.FromResult(new PromptImageRefreshItemDto
            {
                Status = "failed",
                Message = "Prompt metadata is missing.",
                ImageSummary = BuildFailedSummary("Prompt metadata is missing.")
            });
        }

        var metadata = prompt.Metadata;
        // Runs before the id, plan and signature are derived, so all three read the metadata as
        // left by this call.
        metadata.NormalizeUnifiedAppendices();
        var promptId = BuildPromptId(metadata);
        var plan = PromptImageCatalog.Resolve(metadata);
        var signature = ComputeSignature(prompt, plan);
        // Reloaded on every call, so edits to the file by another process are picked up.
        var cache = LoadCache();

        // A hit needs the same id (case-insensitive), an ordinally equal signature and a stored
        // summary; an entry with a null summary counts as a miss and is overwritten.
        if (cache.TryGetValue(promptId, out var cachedEntry) &&
            string.Equals(cachedEntry.Signature, signature, StringComparison.Ordinal) &&
            cachedEntry.ImageSummary != null)
        {
            return Task.FromResult(new PromptImageRefreshItemDto
            {
                PromptId = promptId,
                Status = cachedEntry.ImageSummary.Status,
                CacheHit = true,
                ImageSummary = NormalizeSummary(CloneSummary(cachedEntry.ImageSummary), prompt, plan, signature)
            });
        }

        try
        {
            var imageSummary = BuildStaticLibrarySummary(prompt, plan, signature);

            // Stores a separate copy so the returned summary can be changed without altering the
            // cache entry.
            cache[promptId] = new PromptImageCacheEntry
            {
                Signature = signature,
                ImageSummary = CloneSummary(imageSummary)
            };
            // A failed save is only logged; the result is still returned with CacheHit false.
            TrySaveCache(cache, promptId);

            return Task.FromResult(new PromptImageRefreshItemDto
            {
                PromptId = promptId,
                Status = imageSummary.Status,
                CacheHit = false,
                Message = forceRefresh ? "Prepared prompt artwork metadata from static library." : null,
                ImageSummary = imageSummary
            });
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to prepare prompt image metadata for {PromptId}.", promptId);
            return Task.FromResult(new PromptImageRefreshItemDto
            {
                PromptId = promptId,
                Status = "failed",
                Message = $"Prompt image metadata preparation failed: {ex.Message}",
                CacheHit = false,
                ImageSummary = BuildFailedSummary(ex.Message, signature, plan)
            });
        }
    }

    /// <summary>
    /// Url is left unset. Alt falls back from the image alt to the description to "Scenario ·
    /// ArtStyle" when both are blank or whitespace.
    /// </summary>
    private static PromptImageSummaryDto BuildStaticLibrarySummary(
        PromptTemplate prompt,
        PromptImageCatalogEntry plan,
        string signature)
    {
        var metadata = prompt.Metadata!;
        var imageDefinition = metadata.GetEffectiveImage();
        // Only when neither timestamp is usable does UpdatedAt take the current time, so it then
        // differs between rebuilds.
        var updatedAt = metadata.LastModifiedAt ?? ParseDateTime(metadata.LastModified) ?? DateTime.UtcNow;

        return new PromptImageSummaryDto
        {
            Status = "ready",
            Alt = FirstNonEmpty(
                imageDefinition?.Alt,
                metadata.Description,
                $"{metadata.Scenario} · {plan.ArtStyle}"),
            Signature = signature,
            UpdatedAt = updatedAt,
            StageStyleKey = plan.StageStyleKey,
            StageStyleLabel = plan.StageStyleLabel,
            ArtStyle = plan.ArtStyle,
            DisplayMode = plan.DisplayMode,
            PromptDirection = BuildEffectivePrompt(metadata, imageDefinition, plan),
            Source = DefaultSource
        };
    }

    private static PromptImageSummaryDto BuildFailedSummary(
        string message,
        string? signature = null,
        PromptImageCatalogEntry? plan = null)
    {
        return new PromptImageSummaryDto
        {
            Status = "failed",
            ErrorMessage = message,
            Signature = signature,
            StageStyleKey = plan?.StageStyleKey,
            StageStyleLabel = plan?.StageStyleLabel,
            ArtStyle = plan?.ArtStyle,
            DisplayMode = plan?.DisplayMode,
            PromptDirection = plan?.PromptDirection,
            Source = DefaultSource
        };
    }

    /// <summary>
    /// Overwrites every plan-derived field and clears Url, but keeps a non-blank stored Alt and a
    /// stored UpdatedAt, falling back as in BuildStaticLibrarySummary only when they are missing.
    /// </summary>
    private static PromptImageSummaryDto NormalizeSummary(
        PromptImageSummaryDto summary,
        PromptTemplate prompt,
        PromptImageCatalogEntry plan,
        string signature)
    {
        var metadata = prompt.Metadata!;
        summary.Status = "ready";
        summary.Url = null;
        summary.Signature = signature;
        summary.StageStyleKey = plan.StageStyleKey;
        summary.StageStyleLabel = plan.StageStyleLabel;
        summary.ArtStyle = plan.ArtStyle;
        summary.DisplayMode = plan.DisplayMode;
        summary.PromptDirection = BuildEffectivePrompt(metadata, metadata.GetEffectiveImage(), plan);
        summary.Source = DefaultSource;
        summary.Alt = FirstNonEmpty(
            summary.Alt,
            metadata.GetEffectiveImage()?.Alt,
            metadata.Description,
            $"{metadata.Scenario} · {plan.ArtStyle}");
        summary.UpdatedAt ??= metadata.LastModifiedAt ?? ParseDateTime(metadata.LastModified) ?? DateTime.UtcNow;
        return summary;
    }

    private static string BuildPromptId(PromptMetadata metadata)
    {
        // Scenario "review" with Locale "en" gives "review.en"; because the cache compares keys
        // ignoring case, "Review.EN" reaches the same entry.
        return $"{metadata.Scenario}.{metadata.Locale}";
    }

    private static string BuildEffectivePrompt(PromptMetadata metadata, PromptImageDefinition? imageDefinition, PromptImageCatalogEntry plan)
    {
        // Segments run as plan direction, art style, display mode, then the optional description,
        // image prompt and style tags; blank segments are dropped and the rest joined with a
        // full-width semicolon.
        var parts = new List<string>
        {
            plan.PromptDirection,
            $"固定画风：{plan.ArtStyle}",
            $"显示方式：{plan.DisplayMode}"
        };

        if (!string.IsNullOrWhiteSpace(metadata.Description))
        {
            parts.Add($"场景说明：{metadata.Description.Trim()}");
        }

        if (imageDefinition != null)
        {
            if (!string.IsNullOrWhiteSpace(imageDefinition.Prompt))
            {
                parts.Add($"补充指令：{imageDefinition.Prompt.Trim()}");
            }

            if (imageDefinition.StyleTags is { Count: > 0 })
            {
                // Blank tags are skipped and the rest trimmed and joined with '、'.
                parts.Add($"风格标签：{string.Join('、', imageDefinition.StyleTags.Where(tag => !string.IsNullOrWhiteSpace(tag)).Select(tag => tag.Trim()))}");
            }
        }

        return string.Join("；", parts.Where(part => !string.IsNullOrWhiteSpace(part)));
    }

    private static string ComputeSignature(PromptTemplate prompt, PromptImageCatalogEntry plan)
    {
        var metadata = prompt.Metadata!;
        var imageDefinition = metadata.GetEffectiveImage();
        // Converted to UTC and written in the round-trip format, so the same instant yields the
        // same text.
        var lastModifiedAt = metadata.LastModifiedAt?.ToUniversalTime().ToString("O") ?? string.Empty;
        // Nulls become empty strings so each value keeps its position in the newline-joined
        // payload, and tag lists are sorted ignoring case so their order does not change the
        // signature.
        var payload = string.Join(
            "\n",
            metadata.Scenario,
            metadata.Locale,
            metadata.Description ?? string.Empty,
            metadata.GetEffectiveIcon() ?? string.Empty,
            string.Join('|', metadata.GetEffectiveTags().OrderBy(tag => tag, StringComparer.OrdinalIgnoreCase)),
            plan.StageStyleKey,
            plan.StageStyleLabel,
            plan.ArtStyle,
            plan.DisplayMode,
            plan.PromptDirection,
            imageDefinition?.Prompt ?? string.Empty,
            imageDefinition?.Alt ?? string.Empty,
            imageDefinition?.AspectRatio ?? string.Empty,
            string.Join('|', (imageDefinition?.StyleTags ?? []).OrderBy(tag => tag, StringComparer.OrdinalIgnoreCase)),
            prompt.UserPromptTemplate ?? string.Empty,
            metadata.LastModified ?? string.Empty,
            lastModifiedAt);

        var hash = SHA256.HashData(Encoding.UTF8.GetBytes(payload));
        // SHA-256 yields 32 bytes, 64 hex digits; the first 24 lowercase digits, 96 bits, are
        // kept.
        return Convert.ToHexString(hash).ToLowerInvariant()[..24];
    }

    private Dictionary<string, PromptImageCacheEntry> LoadCache()
    {
        lock (_cacheLock)
        {
            if (!File.Exists(_cacheFilePath))
            {
                // Keys compare ignoring case, matching the lookup in GenerateOrReuseSummaryAsync.
                return new Dictionary<string, PromptImageCacheEntry>(StringComparer.OrdinalIgnoreCase);
            }

            try
            {
                var json = File.ReadAllText(_cacheFilePath);
                var cache = JsonSerializer.Deserialize<Dictionary<string, PromptImageCacheEntry>>(json, _jsonOptions);
                // The deserialized dictionary uses the default comparer, so it is copied into one
                // that ignores case.
                return cache != null
                    ? new Dictionary<string, PromptImageCacheEntry>(cache, StringComparer.OrdinalIgnoreCase)
                    : new Dictionary<string, PromptImageCacheEntry>(StringComparer.OrdinalIgnoreCase);
            }
            catch (Exception ex)
            {
                // A corrupt file yields an empty cache, and the next save replaces it.
                _logger.LogWarning(ex, "Failed to read prompt image cache from {CacheFilePath}. Rebuilding cache.", _cacheFilePath);
                return new Dictionary<string, PromptImageCacheEntry>(StringComparer.OrdinalIgnoreCase);
            }
        }
    }

    private void TrySaveCache(Dictionary<string, PromptImageCacheEntry> cache, string promptId)
    {
        try
        {
            lock (_cacheLock)
            {
                var json = JsonSerializer.Serialize(cache, _jsonOptions);
                // Writes straight over the cache file rather than through a temporary file.
                File.WriteAllText(_cacheFilePath, json);
            }
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Failed to persist prompt image cache for {PromptId} at {CacheFilePath}. Continuing without updating the on-disk cache.",
                promptId, _cacheFilePath);
        }
    }

    private static PromptImageSummaryDto CloneSummary(PromptImageSummaryDto source)
    {
        // Copies each summary field one by one, so the cached and returned objects never share the
        // same instance.
        return new PromptImageSummaryDto
        {
            Status = source.Status,
            Url = source.Url,
            Alt = source.Alt,
            Signature = source.Signature,
            UpdatedAt = source.UpdatedAt,
            StageStyleKey = source.StageStyleKey,
            StageStyleLabel = source.StageStyleLabel,
            ArtStyle = source.ArtStyle,
            DisplayMode = source.DisplayMode,
            PromptDirection = source.PromptDirection,
            Source = source.Source,
            ErrorMessage = source.ErrorMessage
        };
    }

    private static DateTime? ParseDateTime(string? value)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return null;
        }

        // A value without an offset is taken as UTC and any result is converted to UTC; text that
        // does not parse gives null.
        return DateTime.TryParse(
            value,
            CultureInfo.InvariantCulture,
            DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal,
            out var parsed)
                ? parsed
                : null;
    }

    private static string? FirstNonEmptyOrNull(params string?[] values)
    {
        // Returns the first non-blank value, trimmed: (null, "  ", " x ") gives "x"; all blank
        // gives null.
        return values.FirstOrDefault(value => !string.IsNullOrWhiteSpace(value))?.Trim();
    }

    private static string FirstNonEmpty(params string?[] values)
    {
        return FirstNonEmptyOrNull(values) ?? string.Empty;
    }

    private sealed class PromptImageCacheEntry
    {
        /// <summary>
        /// The empty default never equals a computed 24-digit signature, so an entry without one
        /// always misses.
        /// </summary>
        public string Signature { get; set; } = string.Empty;
        public PromptImageSummaryDto? ImageSummary { get; set; }
    }
}
