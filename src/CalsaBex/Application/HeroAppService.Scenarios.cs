/*
 * Routes scenario rosters, the fallback emergency team, scenario favorites and the system default
 * hero to one scenario configuration grain, adding the locally built scenario catalog and hero
 * list to each request. Standard rosters are marked locked with reason "fallback-required"
 * whenever the emergency team has no member that is both enabled and not missing. A fallback
 * roster is appended after them, with a sort order one past the highest catalog sort order. Roster
 * and team saves trim and deduplicate hero ids, reject unknown ones and hand the caller's expected
 * version to the grain. Hero persona file paths are built under the active save config root and
 * refused if they resolve outside it.
 */
using System.Text.Json;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Logging;
using CalsaBex.Application.Contracts;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.Application.Services;
using CalsaBex.DomainServices;
using CalsaBex.DomainServices.Contracts;
using CalsaBex.Models;
using CalsaBex.Orleans;
using CalsaBex.Orleans.State;
using Orleans;
using Volo.Abp;
using Volo.Abp.Application.Services;
using Volo.Abp.DependencyInjection;
using Volo.Abp.DynamicProxy;
using Volo.Abp.Uow;
using Volo.Abp.Validation;

namespace CalsaBex.Application;

public partial class HeroAppService : ApplicationService, IHeroAppService
{
    /// <summary>
    /// Turns the zero-based index into a one-based, at-least-two-digit file name: index 0 gives
    /// trait-01.md, 9 gives trait-10.md and 99 gives trait-100.md. The full file path is checked
    /// again even though its directory already passed the check.
    /// </summary>
    private string ResolveHeroTraitPath(SaveLayout layout, HeroId heroId, int index)
    {
        return EnsurePathInsideActiveSaveConfig(
            layout,
            Path.Combine(
                ResolveHeroPersonaDirectoryPath(layout, heroId),
                $"trait-{index + 1:D2}.md"));
    }

    /// <summary>
    /// Builds root / HeroPersonaRootDirectoryName / hero id formatted with "N" /
    /// HeroPersonaDirectoryName, then checks that the result stays under the active save config
    /// root.
    /// </summary>
    private string ResolveHeroPersonaDirectoryPath(SaveLayout layout, HeroId heroId)
    {
        return EnsurePathInsideActiveSaveConfig(
            layout,
            Path.Combine(
                layout.ActiveSaveConfigRootPath,
                HeroPersonaRootDirectoryName,
                heroId.Value.ToString("N"),
                HeroPersonaDirectoryName));
    }

    /// <summary>
    /// GetFullPath collapses "." and ".." segments before the comparison. As a result, a path that
    /// escapes the root yields a relative path beginning with "..". For example, root /saves/a and
    /// input ../b/x resolve to /saves/b/x, whose relative form is ../b/x, so it throws. A relative
    /// result that is still rooted means the path sits on another drive or volume, and it is
    /// rejected as well.
    /// </summary>
    private static string EnsurePathInsideActiveSaveConfig(SaveLayout layout, string path)
    {
        string absolutePath = Path.IsPathRooted(path)
            ? Path.GetFullPath(path)
            : Path.GetFullPath(path, layout.ActiveSaveConfigRootPath);
        string relativePath = Path.GetRelativePath(layout.ActiveSaveConfigRootPath, absolutePath);
        if (relativePath.StartsWith("..", StringComparison.Ordinal) || Path.IsPathRooted(relativePath))
        {
            throw new InvalidOperationException($"Persona path must stay inside '{layout.ActiveSaveConfigRootPath}'.");
        }

        return absolutePath;
    }

    private IConfiguration ResolveConfiguration()
    {
        return _configuration;
    }

    /// <summary>
    /// Delegates entirely to the dashboard composer, passing the limit and cancellation token
    /// through unchanged.
    /// </summary>
    public Task<HeroRealtimeDashboardDto> GetRealtimeDashboardAsync(int limit = 5, CancellationToken cancellationToken = default)
    {
        return _heroRealtimeDashboardComposer.GetRealtimeDashboardAsync(limit, cancellationToken);
    }

    public Task<List<HeroScenarioFavoriteSummaryDto>> ListHeroScenarioFavoritesAsync()
    {
        return _grainFactory.GetHeroScenarioConfigurationGrain().ListHeroScenarioFavoritesAsync();
    }

    public Task<HeroScenarioFavoriteDto> GetHeroScenarioFavoriteAsync(string id)
    {
        return _grainFactory.GetHeroScenarioConfigurationGrain().GetHeroScenarioFavoriteAsync(id);
    }

    /// <summary>
    /// The command bundles the caller's expected live precondition with a fresh catalog and hero
    /// snapshot taken before the grain call.
    /// </summary>
    public async Task<HeroScenarioFavoriteDto> CreateHeroScenarioFavoriteAsync(string name, HeroScenarioFavoritePreconditionDto expectedLive)
    {
        var command = await BuildFavoriteCommandAsync(expectedLive);
        return await _grainFactory.GetHeroScenarioConfigurationGrain().CreateHeroScenarioFavoriteAsync(name, command);
    }

    public Task<HeroScenarioFavoriteDto> RenameHeroScenarioFavoriteAsync(string id, string name, int expectedVersion)
    {
        return _grainFactory.GetHeroScenarioConfigurationGrain().RenameHeroScenarioFavoriteAsync(id, name, expectedVersion);
    }

    public async Task<HeroScenarioFavoriteDto> UpdateHeroScenarioFavoriteAsync(string id, int expectedVersion, HeroScenarioFavoritePreconditionDto expectedLive)
    {
        var command = await BuildFavoriteCommandAsync(expectedLive);
        return await _grainFactory.GetHeroScenarioConfigurationGrain().UpdateHeroScenarioFavoriteAsync(id, expectedVersion, command);
    }

    public Task DeleteHeroScenarioFavoriteAsync(string id, int expectedVersion)
    {
        return _grainFactory.GetHeroScenarioConfigurationGrain().DeleteHeroScenarioFavoriteAsync(id, expectedVersion);
    }

    /// <summary>
    /// The grain applies the favorite, and the lock state is then recomputed from the fallback team
    /// it returns. The sort order comes from the catalog captured in the command, so it reflects
    /// the state before the apply.
    /// </summary>
    public async Task<HeroScenarioFavoriteApplyResultDto> ApplyHeroScenarioFavoriteAsync(string id, int expectedVersion, HeroScenarioFavoritePreconditionDto expectedLive)
    {
        var command = await BuildFavoriteCommandAsync(expectedLive);
        var result = await _grainFactory.GetHeroScenarioConfigurationGrain().ApplyHeroScenarioFavoriteAsync(
            new HeroScenarioFavoriteApplyRequest
            {
                FavoriteId = id,
                ExpectedFavoriteVersion = expectedVersion,
                Command = command
            });
        var standardItems = command.Definitions;
        var fallbackConfigured = IsFallbackConfigured(result.Fallback);
        foreach (var roster in result.Scenarios)
        {
            ApplyStandardLockState(roster, fallbackConfigured);
        }

        var fallbackRoster = BuildFallbackScenarioRoster(result.Fallback, ResolveFallbackSortOrder(standardItems));

        // The fallback roster is returned twice: once appended as the last entry of Scenarios and
        // once on its own as Fallback.
        return new HeroScenarioFavoriteApplyResultDto
        {
            FavoriteId = result.Favorite.Id,
            FavoriteVersion = result.Favorite.Version,
            Scenarios = result.Scenarios.Append(fallbackRoster).ToList(),
            PreservedScenarioKeys = result.PreservedScenarioKeys,
            Fallback = fallbackRoster
        };
    }

    /// <summary>
    /// Loads the catalog, the effective CLI enablement and the hero list one after another. The CLI
    /// enablement is computed once and then resolved for each hero by its CliEquipmentId.
    /// </summary>
    private async Task<HeroScenarioFavoriteCommandDto> BuildFavoriteCommandAsync(HeroScenarioFavoritePreconditionDto expectedLive)
    {
        var definitions = await BuildScenarioCatalogAsync();
        var effectivePrimaryEnablement = await BuildEffectiveAgentCliEnablementAsync();
        var heroes = await _heroRepository.GetListAsync();
        var availableHeroes = heroes
            .Select(hero => BuildScenarioMemberDto(hero, ResolveAgentCliEnabled(hero.CliEquipmentId, effectivePrimaryEnablement)))
            .ToList();
        return new HeroScenarioFavoriteCommandDto
        {
            ExpectedLive = expectedLive,
            Definitions = definitions,
            AvailableHeroes = availableHeroes
        };
    }

    /// <summary>
    /// EnsureCatalogAsync runs twice. The first call makes sure the catalog exists before the
    /// summary sync. The second re-reads the rosters so that any changes from the sync are
    /// returned.
    /// </summary>
    public async Task<List<HeroScenarioRosterDto>> GetScenariosAsync()
    {
        var definitions = await BuildScenarioCatalogAsync();
        var herocatalog = _grainFactory.GetHeroScenarioConfigurationGrain();
        await herocatalog.EnsureCatalogAsync(definitions);
        // The summary sync runs only when the window check returns true. Otherwise the rosters are
        // read without syncing.
        if (TryBeginScenarioSummarySyncWindow())
        {
            await SyncConfiguredScenarioSummariesAsync();
        }
        var rosters = await herocatalog.EnsureCatalogAsync(definitions);
        var fallbackTeam = await herocatalog.GetSpecialEmergencyTeamAsync();
        var fallbackConfigured = IsFallbackConfigured(fallbackTeam);
        foreach (var roster in rosters)
        {
            ApplyStandardLockState(roster, fallbackConfigured);
        }

        // The list the grain returned is extended in place, so the fallback roster always comes
        // last.
        rosters.Add(BuildFallbackScenarioRoster(
            fallbackTeam,
            ResolveFallbackSortOrder(definitions)));
        return rosters;
    }

    public async Task<List<HeroScenarioSelectableHeroDto>> GetScenarioSelectableHeroesAsync()
    {
        // A cache hit returns the cached list instance itself. A null cached value is treated as a
        // miss.
        if (_memoryCache.TryGetValue(SelectableHeroLookupCacheKey, out List<HeroScenarioSelectableHeroDto>? cachedHeroes)
            && cachedHeroes is not null)
        {
            return cachedHeroes;
        }

        // Enablement and heroes load concurrently. Reading .Result afterwards does not block,
        // because WhenAll has already awaited both tasks.
        var effectivePrimaryEnablementTask = BuildEffectiveAgentCliEnablementAsync();
        var heroesTask = _heroRepository.GetListAsync();
        await Task.WhenAll(effectivePrimaryEnablementTask, heroesTask);

        var heroes = heroesTask.Result
            .Select(hero => MapToSelectableHeroDto(
                hero,
                ResolveAgentCliEnabled(hero.CliEquipmentId, effectivePrimaryEnablementTask.Result)))
            .OrderBy(x => x.SortOrder)
            .ThenBy(x => x.Name, StringComparer.OrdinalIgnoreCase)
            .ToList();

        _memoryCache.Set(SelectableHeroLookupCacheKey, heroes, SelectableHeroLookupCacheDuration);

        return heroes;
    }

    public async Task<HeroScenarioRosterDto?> SaveScenarioRosterAsync(string scriptKey, SaveHeroScenarioRosterDto input)
    {
        ArgumentNullException.ThrowIfNull(input);

        var normalizedScriptKey = HeroScenarioCatalog.NormalizeScriptKey(scriptKey);
        // The fallback key is handled separately and never reaches the standard catalog lookup.
        if (HeroScenarioCatalog.IsFallbackScriptKey(normalizedScriptKey))
        {
            return await SaveFallbackScenarioAsync(input);
        }

        var definitions = await BuildScenarioCatalogAsync();

        var definition = definitions.FirstOrDefault(x => x.ScriptKey == normalizedScriptKey);
        if (definition is null)
        {
            throw new UserFriendlyException($"Unknown scenario scriptKey '{normalizedScriptKey}'.", logLevel: LogLevel.Warning);
        }

        // Blank ids are dropped, the rest are trimmed and case-insensitive duplicates removed,
        // keeping the first: [" a ", "A", "", "b"] becomes ["a", "b"].
        var requestedHeroIds = input.HeroIds
            .Where(x => !string.IsNullOrWhiteSpace(x))
            .Select(x => x.Trim())
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToList();

        var allHeroes = await BuildSelectableHeroLookupAsync();

        var heroLookup = allHeroes;
        // Every unknown id is collected first, so a single exception reports all of them rather
        // than only the first.
        var missingHeroIds = requestedHeroIds.Where(x => !heroLookup.ContainsKey(x)).ToList();
        if (missingHeroIds.Count > 0)
        {
            throw new UserFriendlyException($"Unknown heroes in scenario roster: {string.Join(", ", missingHeroIds)}", logLevel: LogLevel.Warning);
        }

        // Members keep the order of the request and are all built as non-default.
        var members = requestedHeroIds
            .Select(heroId => BuildScenarioMemberDto(heroLookup[heroId], isDefault: false))
            .ToList();

        var grain = _grainFactory.GetHeroScenarioConfigurationGrain();
        var rosters = await grain.EnsureCatalogAsync(definitions);
        var fallbackTeam = await grain.GetSpecialEmergencyTeamAsync();
        var fallbackConfigured = IsFallbackConfigured(fallbackTeam);

        // While no usable fallback team exists, this roster can only keep or drop heroes it
        // already has. Adding new ones is refused.
        if (!fallbackConfigured)
        {
            EnsureNoAddedHeroesWhileFallbackIsUnconfigured(rosters, normalizedScriptKey, requestedHeroIds);
        }

        var saved = await grain.SaveScenarioRosterAsync(definition, members, input.ExpectedVersion);
        // The saved roster gets the same lock state computed before the save, because the fallback
        // team is not touched here.
        ApplyStandardLockState(saved, fallbackConfigured);
        return saved;
    }

    /// <summary>
    /// Reuses the emergency team update for its id validation, then wraps the result in the roster
    /// shape so callers of SaveScenarioRosterAsync get a uniform result.
    /// </summary>
    private async Task<HeroScenarioRosterDto?> SaveFallbackScenarioAsync(SaveHeroScenarioRosterDto input)
    {
        var team = await UpdateSpecialEmergencyTeamAsync(new UpdateHeroSpecialEmergencyTeamDto
        {
            HeroIds = input.HeroIds,
            ExpectedVersion = input.ExpectedVersion
        });
        var standardItems = await BuildScenarioCatalogAsync();
        return BuildFallbackScenarioRoster(team, ResolveFallbackSortOrder(standardItems));
    }

    internal static bool IsFallbackConfigured(HeroSpecialEmergencyTeamDto? team)
    {
        // A null team, an empty team, or a team whose members are all disabled or missing counts
        // as not configured.
        return team is not null && team.Members.Any(member => member.IsEnabled && !member.IsMissing);
    }

    private static int ResolveFallbackSortOrder(IReadOnlyCollection<HeroScenarioCatalogItemDto> standardItems)
    {
        // Catalog sort orders 10, 20 and 30 give 31. An empty catalog gives 0.
        return standardItems.Count == 0 ? 0 : standardItems.Max(item => item.SortOrder) + 1;
    }

    /// <summary>
    /// The fallback roster uses a fixed script key and kind and is never locked. Its version and
    /// members come straight from the team.
    /// </summary>
    private static HeroScenarioRosterDto BuildFallbackScenarioRoster(HeroSpecialEmergencyTeamDto team, int sortOrder)
    {
        return new HeroScenarioRosterDto
        {
            ScriptKey = "fallback.emergency-team",
            DisplayName = FallbackScenarioDisplayName,
            Description = FallbackScenarioDescription,
            GroupKey = "fallback",
            SortOrder = sortOrder,
            Version = team.Version,
            Members = team.Members,
            Kind = "fallback",
            IsLocked = false,
            LockReason = null
        };
    }

    /// <summary>
    /// Mutates the roster in place. Every standard roster is unlocked together once the fallback is
    /// configured and locked together otherwise.
    /// </summary>
    private static void ApplyStandardLockState(HeroScenarioRosterDto roster, bool fallbackConfigured)
    {
        roster.Kind = "standard";
        roster.IsLocked = !fallbackConfigured;
        roster.LockReason = fallbackConfigured ? null : "fallback-required";
    }

    private static void EnsureNoAddedHeroesWhileFallbackIsUnconfigured(
        IEnumerable<HeroScenarioRosterDto> rosters,
        string scriptKey,
        IReadOnlyCollection<string> requestedHeroIds)
    {
        // Only explicitly added members of the matching roster count: the script key matches
        // ordinally, default members are skipped, and members with a FallbackSource are skipped.
        var persistedHeroIds = rosters
            .Where(roster => string.Equals(roster.ScriptKey, scriptKey, StringComparison.Ordinal))
            .SelectMany(roster => roster.Members)
            .Where(member => !member.IsDefault && string.IsNullOrWhiteSpace(member.FallbackSource))
            .Select(member => member.HeroId)
            .ToHashSet(StringComparer.OrdinalIgnoreCase);

        // With persisted ids {a, b}, a request of [b] or [] passes, but [a, c] throws, because c
        // would be a new addition.
        if (requestedHeroIds.Any(heroId => !persistedHeroIds.Contains(heroId)))
        {
            throw new UserFriendlyException(
                FallbackRequiredMessage,
                code: "fallback-required",
                logLevel: LogLevel.Warning);
        }
    }

    public async Task<HeroSpecialEmergencyTeamDto?> GetSpecialEmergencyTeamAsync()
    {
        var grain = _grainFactory.GetHeroScenarioConfigurationGrain();
        return await grain.GetSpecialEmergencyTeamAsync();
    }

    public async Task<HeroSpecialEmergencyTeamDto?> UpdateSpecialEmergencyTeamAsync(UpdateHeroSpecialEmergencyTeamDto input)
    {
        ArgumentNullException.ThrowIfNull(input);

        var requestedHeroIds = input.HeroIds
            .Where(x => !string.IsNullOrWhiteSpace(x))
            .Select(x => x.Trim())
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToList();

        var heroLookup = await BuildSelectableHeroLookupAsync();
        var missingHeroIds = requestedHeroIds.Where(x => !heroLookup.ContainsKey(x)).ToList();
        if (missingHeroIds.Count > 0)
        {
            throw new UserFriendlyException($"Unknown heroes in special emergency team: {string.Join(", ", missingHeroIds)}", logLevel: LogLevel.Warning);
        }

        var grain = _grainFactory.GetHeroScenarioConfigurationGrain();
        // The grain receives every selectable hero as a member, not just the requested ones. The
        // requested ids are passed separately to pick the team.
        var members = heroLookup.Values
            .Select(hero => BuildScenarioMemberDto(hero, isDefault: false))
            .ToList();

        return await grain.SaveSpecialEmergencyTeamAsync(requestedHeroIds, members, input.ExpectedVersion);
    }

    public async Task<string?> GetDefaultHeroAsync()
    {
        var grain = _grainFactory.GetHeroScenarioConfigurationGrain();
        var defaultHero = await grain.GetSystemDefaultHeroAsync();
        // Returns null when the grain reports no system default hero.
        return defaultHero?.HeroId;
    }

    public async Task SetDefaultHeroAsync(UpdateDefaultHeroDto input)
    {
        ArgumentNullException.ThrowIfNull(input);

        var grain = _grainFactory.GetHeroScenarioConfigurationGrain();
        var heroLookup = await BuildSelectableHeroLookupAsync();
        // HeroId is forwarded unchanged, together with a member entry for every selectable hero.
        var members = heroLookup.Values
            .Select(hero => BuildScenarioMemberDto(hero, isDefault: false))
            .ToList();

        await grain.SetSystemDefaultHeroAsync(input.HeroId, members);
    }
}
