/*
 * Builds the hero scenario catalog by merging prompts that carry an enabled scenario configuration
 * with preset tasks, and caches the merged list in `_memoryCache`. It also pushes hero summaries
 * to the scenario configuration grain, maps heroes into member and selectable DTOs, resolves SOUL
 * bindings, normalizes trait lists and returns the user points snapshot. Three cache entries are
 * shared across these methods: the catalog, the selectable-hero lookup and the summary-sync
 * throttle flag. Any hero change clears the lookup and throttle entries before the grain is
 * refreshed, so later reads rebuild from current data.
 */
using System.Security.Cryptography;
using System.IO.Compression;
using System.Runtime.CompilerServices;
using System.Text.Encodings.Web;
using System.Text.Json;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Volo.Abp;
using Volo.Abp.Application.Services;
using Volo.Abp.Domain.Repositories;
using CalsaBex.Application.Contracts;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.Application.DTOs;
using CalsaBex.Application.Services;
using CalsaBex.ClaudeHelper.AI;
using CalsaBex.ClaudeHelper.AI.BuiltInSkills;
using CalsaBex.ClaudeHelper.Prompts;
using CalsaBex.ClaudeHelper.Prompts.Models;
using CalsaBex.ClaudeHelper.AI.Providers;
using CalsaBex.ClaudeHelper.Services;
using CalsaBex.DomainServices;
using CalsaBex.DomainServices.Contracts;
using CalsaBex.Orleans;
using CalsaBex.Models;
using CalsaBex.SignalR;

namespace CalsaBex.Application;

public partial class HeroAppService : ApplicationService, IHeroAppService
{
    /// <summary>
    /// Prompt-derived entries are added before preset tasks, and AddUniqueScenarioDefinition keeps
    /// the first entry per script key. A preset task whose script key matches a configured prompt
    /// is therefore dropped. Passing refresh skips the cache read but still overwrites the cached
    /// list.
    /// </summary>
    private async Task<List<HeroScenarioCatalogItemDto>> BuildScenarioCatalogAsync(bool refresh = false)
    {
        // A cache hit counts only when the stored list is non-null; otherwise the catalog is
        // rebuilt.
        if (!refresh && _memoryCache.TryGetValue(ScenarioCatalogCacheKey, out List<HeroScenarioCatalogItemDto>? cachedCatalog)
            && cachedCatalog is not null)
        {
            return cachedCatalog;
        }

        var prompts = await _promptsAppService.GetPromptsListAsync();
        // Prompts with a blank scenario are excluded, and grouping ignores case, so "Code-Review"
        // and "code-review" form one group and yield at most one catalog entry.
        var promptGroups = prompts
            .Where(prompt => !string.IsNullOrWhiteSpace(prompt.Scenario))
            .GroupBy(prompt => prompt.Scenario!, StringComparer.OrdinalIgnoreCase)
            .ToDictionary(
                group => group.Key,
                group => group.ToList(),
                StringComparer.OrdinalIgnoreCase);

        var definitions = new List<HeroScenarioCatalogItemDto>();

        foreach (var candidatePrompts in promptGroups.Values)
        {
            // One representative prompt per scenario is chosen, while the whole group is still
            // passed on so the visual can come from a different locale.
            var prompt = SelectPromptForCatalog(candidatePrompts);
            if (prompt is null)
            {
                continue;
            }

            // Scenarios without a complete, enabled configuration produce no catalog entry at all.
            if (TryCreateConfiguredScenarioDefinition(prompt, candidatePrompts, out var configuredDefinition))
            {
                AddUniqueScenarioDefinition(definitions, configuredDefinition!);
                continue;
            }
        }

        // Preset tasks go into the "hagitask" group with their sort order offset by 200, so a task
        // with SortOrder 5 gets 205.
        var presetTaskCatalog = await _presetTaskCatalogProvider.GetSnapshotAsync();
        foreach (var presetTask in presetTaskCatalog.Items)
        {
            AddUniqueScenarioDefinition(
                definitions,
                CreateCatalogItem(
                    presetTask.ScriptKey,
                    displayNameKey: null,
                    presetTask.Title,
                    descriptionKey: null,
                    presetTask.Description,
                    "hagitask",
                    200 + presetTask.SortOrder,
                    sceneBackgroundImageSlot: PresetTaskCatalogProvider.ResolvePresetTaskBackgroundImageSlot(presetTask),
                    displayNames: presetTask.SupportedLocales.ToDictionary(
                        locale => locale,
                        locale => presetTask.ResolveText(locale, presetTask.Panel.Title, presetTask.Title),
                        StringComparer.OrdinalIgnoreCase),
                    descriptions: presetTask.SupportedLocales
                        .Select(locale => new
                        {
                            Locale = locale,
                            Description = presetTask.ResolveText(locale, presetTask.Panel.Description, presetTask.Description)
                        })
                        .Where(entry => !string.IsNullOrWhiteSpace(entry.Description))
                        .ToDictionary(entry => entry.Locale, entry => entry.Description!, StringComparer.OrdinalIgnoreCase)));
        }

        // The list stored in the cache is the same instance returned here, so callers that mutate
        // it also change the cached catalog.
        _memoryCache.Set(ScenarioCatalogCacheKey, definitions, ScenarioCatalogCacheDuration);
        return definitions;
    }

    /// <summary>
    /// Script and group keys are normalized here, so every catalog item holds normalized keys.
    /// Localized dictionaries are rebuilt as case-insensitive maps, and null maps become empty
    /// ones. A null visual leaves all prompt visual fields null.
    /// </summary>
    private static HeroScenarioCatalogItemDto CreateCatalogItem(
        string scriptKey,
        string? displayNameKey,
        string displayName,
        string? descriptionKey,
        string? description,
        string groupKey,
        int sortOrder,
        PromptScenarioVisual? visual = null,
        int? sceneBackgroundImageSlot = null,
        IReadOnlyDictionary<string, string>? displayNames = null,
        IReadOnlyDictionary<string, string>? descriptions = null) => new()
        {
            ScriptKey = HeroScenarioCatalog.NormalizeScriptKey(scriptKey),
            DisplayNameKey = displayNameKey,
            DisplayName = displayName,
            DescriptionKey = descriptionKey,
            Description = description,
            DisplayNames = displayNames?.ToDictionary(
                pair => pair.Key,
                pair => pair.Value,
                StringComparer.OrdinalIgnoreCase) ?? new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase),
            Descriptions = descriptions?.ToDictionary(
                pair => pair.Key,
                pair => pair.Value,
                StringComparer.OrdinalIgnoreCase) ?? new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase),
            GroupKey = HeroScenarioCatalog.NormalizeGroupKey(groupKey),
            SortOrder = sortOrder,
            Icon = visual?.Icon,
            PromptStageStyleKey = visual?.StageStyleKey,
            PromptStageStyleLabel = visual?.StageStyleLabel,
            PromptArtStyle = visual?.ArtStyle,
            PromptDisplayMode = visual?.DisplayMode,
            PromptImageSummary = visual?.ImageSummary,
            SceneBackgroundImageSlot = sceneBackgroundImageSlot
        };

    /// <summary>
    /// Splits on hyphens, trims and drops empty pieces, then upper-cases only the first letter of
    /// each word. "code-review" becomes "Code Review", "api-GATEWAY" becomes "Api GATEWAY", and
    /// "--" falls back to "Prompt".
    /// </summary>
    private static string BuildPromptScenarioName(string scenario)
    {
        var words = scenario.Split('-', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        if (words.Length == 0)
        {
            return "Prompt";
        }

        return string.Join(" ", words.Select(word => char.ToUpperInvariant(word[0]) + word[1..]));
    }

    /// <summary>
    /// Uses the prompt's own description when it is non-blank; otherwise it builds a generic
    /// sentence naming the scenario.
    /// </summary>
    private static string BuildPromptScenarioDescription(string scenario, PromptDTO? prompt)
    {
        if (!string.IsNullOrWhiteSpace(prompt?.Description))
        {
            return prompt.Description!;
        }

        return "Runtime member routing for prompt scenario '" + scenario + "'.";
    }

    private static PromptScenarioVisual? GetPromptVisual(IEnumerable<PromptDTO> prompts)
    {
        // Ranking puts prompts with a "ready" image summary first, then the zh-CN locale, then
        // locales in alphabetical order. This can pick a different prompt than
        // SelectPromptForCatalog, which ranks enabled configuration first.
        var selectedPrompt = prompts
            .OrderByDescending(prompt => string.Equals(prompt.ImageSummary?.Status, "ready", StringComparison.OrdinalIgnoreCase))
            .ThenByDescending(prompt => string.Equals(prompt.Locale, "zh-CN", StringComparison.OrdinalIgnoreCase))
            .ThenBy(prompt => prompt.Locale, StringComparer.OrdinalIgnoreCase)
            .FirstOrDefault();

        if (selectedPrompt is null)
        {
            return null;
        }

        return new PromptScenarioVisual
        {
            Icon = selectedPrompt.Icon,
            StageStyleKey = selectedPrompt.StageStyleKey,
            StageStyleLabel = selectedPrompt.StageStyleLabel,
            ArtStyle = selectedPrompt.ArtStyle,
            DisplayMode = selectedPrompt.DisplayMode,
            ImageSummary = selectedPrompt.ImageSummary
        };
    }

    /// <summary>
    /// Ranks by enabled scenario configuration, then "ready" image summary, then zh-CN, then locale
    /// name. Because LINQ ordering is stable, ties keep the order in which prompts were listed. An
    /// empty input returns null.
    /// </summary>
    private static PromptDTO? SelectPromptForCatalog(IEnumerable<PromptDTO> prompts) =>
        prompts
            .OrderByDescending(prompt => prompt.ScenarioConfiguration?.Enabled == true)
            .ThenByDescending(prompt => string.Equals(prompt.ImageSummary?.Status, "ready", StringComparison.OrdinalIgnoreCase))
            .ThenByDescending(prompt => string.Equals(prompt.Locale, "zh-CN", StringComparison.OrdinalIgnoreCase))
            .ThenBy(prompt => prompt.Locale, StringComparer.OrdinalIgnoreCase)
            .FirstOrDefault();

    private static bool TryCreateConfiguredScenarioDefinition(
        PromptDTO prompt,
        IEnumerable<PromptDTO> prompts,
        out HeroScenarioCatalogItemDto? definition)
    {
        definition = null;
        var configuration = prompt.ScenarioConfiguration;
        // All four settings are required. A missing sort order, script key or group key rejects an
        // otherwise enabled configuration.
        if (configuration?.Enabled != true
            || string.IsNullOrWhiteSpace(configuration.ScriptKey)
            || string.IsNullOrWhiteSpace(configuration.GroupKey)
            || configuration.SortOrder is null)
        {
            return false;
        }

        // The display name falls back to the derived scenario name. The description falls back to
        // the prompt description and then to generic text.
        definition = CreateCatalogItem(
            configuration.ScriptKey,
            configuration.DisplayNameKey,
            configuration.DisplayName ?? BuildPromptScenarioName(prompt.Scenario),
            configuration.DescriptionKey,
            configuration.Description ?? BuildPromptScenarioDescription(prompt.Scenario, prompt),
            configuration.GroupKey,
            configuration.SortOrder.Value,
            GetPromptVisual(prompts));
        return true;
    }

    /// <summary>
    /// The comparison is ordinal, which works because existing items already hold keys normalized
    /// by CreateCatalogItem. The fallback script key is always refused with a warning and never
    /// enters the catalog.
    /// </summary>
    private void AddUniqueScenarioDefinition(
        List<HeroScenarioCatalogItemDto> definitions,
        HeroScenarioCatalogItemDto definition)
    {
        var normalizedScriptKey = HeroScenarioCatalog.NormalizeScriptKey(definition.ScriptKey);
        if (HeroScenarioCatalog.IsFallbackScriptKey(normalizedScriptKey))
        {
            Logger.LogWarning(
                "Ignoring scenario catalog entry that declares the reserved Fallback script key {ScriptKey}. Fallback is served from the special emergency team.",
                normalizedScriptKey);
            return;
        }

        var alreadyExists = definitions.Any(item => string.Equals(item.ScriptKey, normalizedScriptKey, StringComparison.Ordinal));

        if (!alreadyExists)
        {
            definitions.Add(definition);
        }
    }

    private async Task SyncHeroScenarioSummaryAsync(Hero hero)
    {
        // Caches are cleared before the grain call, so even if the refresh fails, the next read
        // rebuilds the lookup and the sync throttle window reopens.
        InvalidateScenarioReadCaches();
        var grain = _grainFactory.GetHeroScenarioConfigurationGrain();
        var cliEnablementByEquipmentId = await BuildEffectiveAgentCliEnablementAsync();
        // A hero counts as enabled in scenarios only when both its own flag and the CLI enablement
        // of its equipment are on.
        var primaryEnabled = ResolveAgentCliEnabled(hero.CliEquipmentId, cliEnablementByEquipmentId);
        await grain.RefreshHeroSummaryAsync(BuildScenarioMemberDto(hero, primaryEnabled));
    }

    private async Task RemoveHeroFromScenariosAsync(HeroId heroId)
    {
        InvalidateScenarioReadCaches();
        var grain = _grainFactory.GetHeroScenarioConfigurationGrain();
        // The grain identifies heroes by the string form of the hero id value, matching HeroId in
        // the member DTOs.
        await grain.RemoveHeroAsync(heroId.Value.ToString());
    }

    /// <summary>
    /// Treats CLI enablement as on, so IsEnabled follows only the hero's own flag.
    /// </summary>
    private static HeroScenarioMemberDto BuildScenarioMemberDto(Hero hero) =>
        BuildScenarioMemberDto(hero, primaryEnabled: true);

    /// <summary>
    /// Members built from a Hero entity are never marked missing or default.
    /// </summary>
    private static HeroScenarioMemberDto BuildScenarioMemberDto(Hero hero, bool primaryEnabled)
    {
        return new HeroScenarioMemberDto
        {
            HeroId = hero.Id.Value.ToString(),
            Name = hero.Name,
            Icon = hero.Icon,
            Description = hero.Description,
            ExecutorType = hero.ExecutorType,
            IsEnabled = hero.IsEnabled && primaryEnabled,
            IsMissing = false,
            IsDefault = false
        };
    }

    /// <summary>
    /// Copies IsEnabled as already computed on the selectable DTO; only the default flag is chosen
    /// by the caller.
    /// </summary>
    private static HeroScenarioMemberDto BuildScenarioMemberDto(HeroScenarioSelectableHeroDto hero, bool isDefault = false)
    {
        return new HeroScenarioMemberDto
        {
            HeroId = hero.Id,
            Name = hero.Name,
            Icon = hero.Icon,
            Description = hero.Description,
            ExecutorType = hero.ExecutorType,
            IsEnabled = hero.IsEnabled,
            IsMissing = false,
            IsDefault = isDefault
        };
    }

    /// <summary>
    /// Treats CLI enablement as on, so IsEnabled follows only the hero's own flag.
    /// </summary>
    private HeroScenarioSelectableHeroDto MapToSelectableHeroDto(Hero hero) =>
        MapToSelectableHeroDto(hero, primaryEnabled: true);

    private HeroScenarioSelectableHeroDto MapToSelectableHeroDto(Hero hero, bool primaryEnabled)
    {
        return new HeroScenarioSelectableHeroDto
        {
            Id = hero.Id.Value.ToString(),
            Name = hero.Name,
            Icon = hero.Icon,
            Description = hero.Description,
            ExecutorType = hero.ExecutorType,
            IsEnabled = hero.IsEnabled && primaryEnabled,
            IsBuiltIn = hero.IsBuiltIn,
            IsReadOnly = hero.IsReadOnly,
            SortOrder = hero.SortOrder
        };
    }

    /// <summary>
    /// Keys are hero id strings compared ordinally; duplicate ids would make ToDictionary throw.
    /// </summary>
    private async Task<Dictionary<string, HeroScenarioSelectableHeroDto>> BuildSelectableHeroLookupAsync()
    {
        var heroes = await GetScenarioSelectableHeroesAsync();
        return heroes.ToDictionary(hero => hero.Id, StringComparer.Ordinal);
    }

    /// <summary>
    /// Refreshes each selectable hero one at a time as a non-default member. Unlike
    /// SyncHeroScenarioSummaryAsync, it does not clear caches first.
    /// </summary>
    private async Task SyncConfiguredScenarioSummariesAsync()
    {
        var grain = _grainFactory.GetHeroScenarioConfigurationGrain();
        var heroLookup = await BuildSelectableHeroLookupAsync();
        foreach (var hero in heroLookup.Values)
        {
            await grain.RefreshHeroSummaryAsync(BuildScenarioMemberDto(hero, isDefault: false));
        }
    }

    /// <summary>
    /// Returns true once per ScenarioSummarySyncThrottleDuration by setting a flag entry. Further
    /// calls return false until the entry expires or InvalidateScenarioReadCaches removes it.
    /// </summary>
    private bool TryBeginScenarioSummarySyncWindow()
    {
        if (_memoryCache.TryGetValue(ScenarioSummarySyncThrottleCacheKey, out _))
        {
            return false;
        }

        _memoryCache.Set(
            ScenarioSummarySyncThrottleCacheKey,
            true,
            ScenarioSummarySyncThrottleDuration);
        return true;
    }

    /// <summary>
    /// The catalog cache entry is left in place; only the hero lookup and the sync throttle are
    /// reset.
    /// </summary>
    private void InvalidateScenarioReadCaches()
    {
        _memoryCache.Remove(SelectableHeroLookupCacheKey);
        _memoryCache.Remove(ScenarioSummarySyncThrottleCacheKey);
    }

    /// <summary>
    /// Without a catalog id, the trimmed free-text soul is kept and all catalog fields are null.
    /// With an id, every field, including Soul, comes from the catalog entry, and the requested
    /// text is ignored.
    /// </summary>
    private async Task<ResolvedHeroSoulBinding> ResolveRequestedSoulBindingAsync(
        string? requestedSoulCatalogId,
        string? requestedSoul,
        Hero? existingHero = null)
    {
        var normalizedCatalogId = NormalizeOptional(requestedSoulCatalogId);
        var normalizedSoul = NormalizeOptional(requestedSoul);

        if (normalizedCatalogId is null)
        {
            return new ResolvedHeroSoulBinding(
                SoulCatalogId: null,
                SoulDisplayName: null,
                SoulStyleType: null,
                SoulSummary: null,
                Soul: normalizedSoul);
        }

        var resolvedCatalogEntry = _soulMarketplaceCatalogProvider.FindById(normalizedCatalogId);
        if (resolvedCatalogEntry is null)
        {
            // An unknown catalog id fails the request with a user-facing error instead of binding
            // a partial SOUL.
            throw new UserFriendlyException($"SOUL '{normalizedCatalogId}' is not available for binding.");
        }

        return new ResolvedHeroSoulBinding(
            SoulCatalogId: resolvedCatalogEntry.SoulCatalogId,
            SoulDisplayName: resolvedCatalogEntry.DisplayName,
            SoulStyleType: resolvedCatalogEntry.StyleType,
            SoulSummary: resolvedCatalogEntry.Summary,
            Soul: resolvedCatalogEntry.Soul);
    }

    /// <summary>
    /// Trims the value and maps blank results to null, so "  " gives null and " x " gives "x".
    /// </summary>
    private static string? NormalizeOptional(string? value)
    {
        var trimmed = value?.Trim();
        return string.IsNullOrWhiteSpace(trimmed) ? null : trimmed;
    }

    private void NormalizeTraitBindingsForPersistence(HeroConfigurationDto configuration)
    {
        configuration.Traits = NormalizeTraitBindings(configuration.Traits);
    }

    private void NormalizeTraitBindingsForResponse(HeroConfigurationDto configuration)
    {
        configuration.Traits = NormalizeTraitBindings(configuration.Traits);
    }

    /// <summary>
    /// Null traits become an empty list; otherwise each trait goes through CloneTrait into a new
    /// list that replaces the configuration's list.
    /// </summary>
    private List<HeroTraitDto> NormalizeTraitBindings(IEnumerable<HeroTraitDto>? traits)
    {
        if (traits is null)
        {
            return new List<HeroTraitDto>();
        }

        return traits.Select(CloneTrait).ToList();
    }

    public async Task<UserPointsSnapshotDto> GetUserPointsSnapshotAsync(CancellationToken cancellationToken = default)
    {
        // Cancellation is checked once before the grain call; the token is not passed to the
        // grain.
        cancellationToken.ThrowIfCancellationRequested();

        var snapshot = await _grainFactory.GetUserPointsGrain().GetSnapshotAsync();
        return MapUserPointsSnapshot(snapshot);
    }

    /// <summary>
    /// Maps each field one to one with no defaults or conversion.
    /// </summary>
    private static UserPointsSnapshotDto MapUserPointsSnapshot(UserPointsSnapshot snapshot)
    {
        return new UserPointsSnapshotDto
        {
            UserId = snapshot.UserId,
            Balance = snapshot.Balance,
            RulesVersion = snapshot.RulesVersion,
            UpdatedAtUtc = snapshot.UpdatedAtUtc
        };
    }
}
