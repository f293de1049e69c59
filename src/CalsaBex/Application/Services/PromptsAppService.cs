/*
 * Builds the list of prompts returned to callers and runs image refreshes for the templates held
 * by the prompt loader. The list path filters loaded templates by tag, rewrites each template's
 * metadata in place, adds catalog style fields and an image summary from the coordinator, then
 * sorts. The refresh path keys templates by "Scenario.Locale", refreshes the requested ids (or
 * every id) through the coordinator one at a time, and counts ready against failed. Both paths
 * build ids the same way, so ids sent for refresh match the Id values of listed prompts.
 */
using CalsaBex.Application.Contracts;
using CalsaBex.Application.DTOs;
using CalsaBex.ClaudeHelper.Prompts;
using CalsaBex.ClaudeHelper.Prompts.Models;

namespace CalsaBex.Application.Services;

public class PromptsAppService : IPromptsAppService
{
    private readonly IPromptLoader _promptLoader;
    private readonly PromptImageBatchGenerationCoordinator _promptImageCoordinator;

    public PromptsAppService(
        IPromptLoader promptLoader,
        PromptImageBatchGenerationCoordinator promptImageCoordinator)
    {
        _promptLoader = promptLoader ?? throw new ArgumentNullException(nameof(promptLoader));
        _promptImageCoordinator = promptImageCoordinator ?? throw new ArgumentNullException(nameof(promptImageCoordinator));
    }

    /// <summary>
    /// 获取提示词列表
    /// </summary>
    public async Task<List<PromptDTO>> GetPromptsListAsync(string? tag = null)
    {
        var prompts = _promptLoader.GetAllPrompts();
        var result = new List<PromptDTO>();

        foreach (var entry in prompts)
        {
            // Entries with a null template or null metadata are skipped, so one bad entry does not
            // fail the whole list.
            if (entry.Value?.Metadata == null)
            {
                continue;
            }

            var metadata = entry.Value.Metadata;

            if (!MatchesTag(metadata, tag))
            {
                continue;
            }

            // Mapping is awaited one prompt at a time, and each mapping asks the coordinator for
            // an image summary, so the list waits on one call per matching prompt.
            result.Add(await MapPromptDtoAsync(entry.Value));
        }

        // Prompts with an enabled configuration, a non-blank group key and a sort order come
        // first; then known group rank, group key text, SortOrder (null before numbers), scenario
        // and locale. Example: enabled "chat" with order 5 and enabled "custom" with order 1 share
        // the first tier, but chat ranks 3 and custom int.MaxValue, so chat comes first.
        return result
            .OrderBy(prompt => HasEnabledScenarioSortMetadata(prompt) ? 0 : 1)
            .ThenBy(prompt => GetScenarioGroupSortOrder(prompt.ScenarioConfiguration?.GroupKey))
            .ThenBy(prompt => prompt.ScenarioConfiguration?.GroupKey, StringComparer.OrdinalIgnoreCase)
            .ThenBy(prompt => prompt.ScenarioConfiguration?.SortOrder)
            .ThenBy(prompt => prompt.Scenario, StringComparer.OrdinalIgnoreCase)
            .ThenBy(prompt => prompt.Locale, StringComparer.OrdinalIgnoreCase)
            .ToList();
    }

    public async Task<PromptImageRefreshResponseDto> RefreshPromptImagesAsync(PromptImageRefreshRequest? request = null)
    {
        // ToDictionary throws ArgumentException if two templates produce the same Scenario.Locale
        // key, ignoring case.
        var prompts = _promptLoader.GetAllPrompts()
            .Where(entry => entry.Value?.Metadata != null)
            .ToDictionary(
                entry => $"{entry.Value.Metadata.Scenario}.{entry.Value.Metadata.Locale}",
                entry => entry.Value,
                StringComparer.OrdinalIgnoreCase);

        // Blank ids are dropped, the rest trimmed and deduplicated ignoring case; [" a.en ",
        // "A.EN", ""] becomes ["a.en"].
        var requestedIds = request?.PromptIds?
            .Where(id => !string.IsNullOrWhiteSpace(id))
            .Select(id => id.Trim())
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToList();

        // A missing request, or one whose ids are all blank, refreshes every loaded prompt in key
        // order.
        var targetIds = requestedIds is { Count: > 0 }
            ? requestedIds
            : prompts.Keys.OrderBy(key => key, StringComparer.OrdinalIgnoreCase).ToList();

        // TotalRequested counts ids after deduplication, so ReadyCount plus FailedCount always
        // equals it.
        var result = new PromptImageRefreshResponseDto
        {
            TotalRequested = targetIds.Count
        };

        foreach (var promptId in targetIds)
        {
            // An unknown id is reported as a failed item instead of throwing, and the loop
            // continues.
            if (!prompts.TryGetValue(promptId, out var prompt))
            {
                result.Results.Add(new PromptImageRefreshItemDto
                {
                    PromptId = promptId,
                    Status = "failed",
                    Message = "Prompt not found for image refresh."
                });
                result.FailedCount++;
                continue;
            }

            var item = await _promptImageCoordinator.RefreshPromptAsync(promptId, prompt);
            result.Results.Add(item);

            // Any status other than "ready", compared ignoring case, counts as a failure.
            if (string.Equals(item.Status, "ready", StringComparison.OrdinalIgnoreCase))
            {
                result.ReadyCount++;
            }
            else
            {
                result.FailedCount++;
            }
        }

        return result;
    }

    private async Task<PromptDTO> MapPromptDtoAsync(PromptTemplate prompt)
    {
        // Callers pass only templates with metadata; normalizing first means the catalog, tags and
        // Id are built from trimmed values.
        var metadata = prompt.Metadata!;
        NormalizeMetadata(metadata);

        var catalog = PromptImageCatalog.Resolve(metadata);
        var imageSummary = await _promptImageCoordinator.GetImageSummaryAsync(prompt);
        var scenarioConfiguration = metadata.GetEffectiveScenarioConfiguration();
        var tags = metadata.GetEffectiveTags();

        return new PromptDTO
        {
            Id = $"{metadata.Scenario}.{metadata.Locale}",
            Scenario = metadata.Scenario,
            Locale = metadata.Locale,
            Version = metadata.Version,
            Description = metadata.Description,
            Icon = metadata.GetEffectiveIcon(),
            StageStyleKey = catalog.StageStyleKey,
            StageStyleLabel = catalog.StageStyleLabel,
            ArtStyle = catalog.ArtStyle,
            DisplayMode = catalog.DisplayMode,
            PromptDirection = catalog.PromptDirection,
            ImageSummary = imageSummary,
            Tags = tags.ToList(),
            ScenarioConfiguration = scenarioConfiguration
        };
    }

    /// <summary>
    /// A null or blank tag disables filtering; otherwise the trimmed tag must equal one effective
    /// tag, ignoring case.
    /// </summary>
    private static bool MatchesTag(PromptMetadata metadata, string? tag)
    {
        if (string.IsNullOrWhiteSpace(tag))
        {
            return true;
        }

        var normalizedTag = tag.Trim();
        var existingTags = metadata.GetEffectiveTags();
        return existingTags.Any(existing => string.Equals(existing, normalizedTag, StringComparison.OrdinalIgnoreCase));
    }

    private static bool HasEnabledScenarioSortMetadata(PromptDTO prompt)
    {
        ArgumentNullException.ThrowIfNull(prompt);

        return prompt.ScenarioConfiguration?.Enabled == true &&
               !string.IsNullOrWhiteSpace(prompt.ScenarioConfiguration.GroupKey) &&
               prompt.ScenarioConfiguration.SortOrder.HasValue;
    }

    private static int GetScenarioGroupSortOrder(string? groupKey)
    {
        // Null or unlisted group keys rank int.MaxValue, placing them after the five named groups,
        // where they fall back to key text order.
        return groupKey?.Trim().ToLowerInvariant() switch
        {
            "default" => 0,
            "proposal" => 1,
            "hagitask" or "autotask" => 2,
            "chat" => 3,
            "prompt" => 4,
            _ => int.MaxValue
        };
    }

    private static void NormalizeMetadata(PromptMetadata metadata)
    {
        ArgumentNullException.ThrowIfNull(metadata);

        metadata.Description = metadata.Description.NormalizeOptionalString();
        metadata.Icon = metadata.Icon.NormalizeOptionalString();
        metadata.Author = metadata.Author.NormalizeOptionalString();
        metadata.EmbeddedCommand = metadata.EmbeddedCommand.NormalizeOptionalString();
        // Tags are cleaned the same way as request ids: blanks removed, trimmed, duplicates
        // dropped ignoring case.
        metadata.Tags = metadata.Tags
            .Where(tag => !string.IsNullOrWhiteSpace(tag))
            .Select(tag => tag.Trim())
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToList();
        metadata.TemplateRef = metadata.GetEffectiveTemplateRef();

        // Image and scenario configuration are normalized only when present.
        if (metadata.Image is not null)
        {
            metadata.Image.NormalizeImageDefinition();
        }

        if (metadata.ScenarioConfiguration is not null)
        {
            metadata.ScenarioConfiguration.NormalizeScenarioConfiguration();
        }

        metadata.NormalizeUnifiedAppendices();
    }
}
