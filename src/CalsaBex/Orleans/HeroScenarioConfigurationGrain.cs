/*
 * Stores one persisted configuration document and serves the parts of it: scenario rosters keyed
 * by normalized script key, a special emergency team used as a fallback roster, UI Master scene
 * settings, and saved favorites. Nearly every public method first runs two legacy normalization
 * passes that rewrite older state shapes. It then writes storage only if those passes or the
 * operation changed something. Roster, team, settings and favorite saves use per-item Version
 * counters checked against caller-supplied expected versions. Favorite operations build a separate
 * candidate state and swap it in through PersistFavoriteCandidateAsync, which restores the
 * previous state if the write fails.
 */
using Orleans;
using Orleans.Runtime;
using Microsoft.Extensions.Logging;
using CalsaBex.Orleans.State;
using System.Text.Json;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.Application.Services;

namespace CalsaBex.Orleans;

/// <summary>
/// Hero scenario configuration grain implementation.
/// Manages a cluster-wide configuration stored under the well-known key "global".
/// </summary>
internal sealed class HeroScenarioConfigurationGrain : Grain, IHeroScenarioConfigurationGrain
{
    /// <summary>
    /// Provider identifier passed to the preset catalog snapshot to get the scene registry
    /// projection that validates and defaults UI Master scene keys.
    /// </summary>
    private const string UiMasterSceneProvider = "hero-ui-master-scene";
    /// <summary>
    /// Maximum number of stored favorites; only creation checks it, so renames and updates never
    /// hit this limit.
    /// </summary>
    private const int FavoriteLimit = 100;
    /// <summary>
    /// Maximum length of a favorite name after trimming, enforced by ValidateFavoriteName.
    /// </summary>
    private const int FavoriteNameLimit = 80;
    /// <summary>
    /// Upper bound on a favorite snapshot's JSON size in UTF-8 bytes, checked by CheckSnapshotSize
    /// on create and update.
    /// </summary>
    private const int FavoriteSnapshotLimitBytes = 262144;

    private readonly ILogger<HeroScenarioConfigurationGrain> _logger;
    /// <summary>
    /// Single persisted document for all sections; most mutators edit State in place and then call
    /// WriteStateAsync, while favorite operations replace the State object as a whole.
    /// </summary>
    private readonly IPersistentState<HeroScenarioConfigurationState> _state;
    private readonly IPresetTaskCatalogProvider _presetTaskCatalogProvider;

    public HeroScenarioConfigurationGrain(
        ILogger<HeroScenarioConfigurationGrain> logger,
        [PersistentState("hero-scenario-config", "Default")] IPersistentState<HeroScenarioConfigurationState> state,
        IPresetTaskCatalogProvider? presetTaskCatalogProvider = null)
    {
        _logger = logger;
        _state = state;
        // When no catalog provider is injected, an empty provider stands in, so the scene
        // projection code always has a snapshot to query.
        _presetTaskCatalogProvider = presetTaskCatalogProvider ?? EmptyPresetTaskCatalogProvider.Instance;
    }

    public Task ResetStateAsync()
    {
        // The deactivate callback is passed so the grain drops its in-memory copy after the
        // persisted state is cleared.
        return GrainResetHelper.ClearAndDeactivateAsync(_state, null, DeactivateOnIdle);
    }

    public override async Task OnActivateAsync(CancellationToken cancellationToken)
    {
        // State persistence is handled automatically by Orleans framework.
        await base.OnActivateAsync(cancellationToken);
    }

    /// <summary>
    /// Syncs stored entries with the supplied catalog. Entries whose key is not among the
    /// normalized definition keys are deleted, each definition is upserted, and storage is written
    /// once if anything changed. Rosters come back sorted by SortOrder, then case-insensitively by
    /// DisplayName. Example: stored keys {a, b}, definitions {b, c}: a is removed, b's display
    /// fields are refreshed if they differ, c is created with Version 0 and no members.
    /// </summary>
    public async Task<List<HeroScenarioRosterDto>> EnsureCatalogAsync(List<HeroScenarioCatalogItemDto> definitions)
    {
        // Keys are normalized with the same function UpsertDefinition uses, so the stale-key test
        // and the upsert agree on identity.
        var normalizedDefinitionKeys = definitions
            .Select(definition => HeroScenarioCatalog.NormalizeScriptKey(definition.ScriptKey))
            .ToHashSet(StringComparer.Ordinal);

        // The non-short-circuit | makes both normalizations run even when the first reports a
        // change; || would skip the second pass.
        var changed = NormalizeLegacySpecialEmergencyTeamState() | NormalizeLegacyCalreroTaskKeysState();

        // ToList copies the keys first, because removing from a Dictionary while enumerating its
        // Keys throws.
        foreach (var staleKey in _state.State.Entries.Keys
            .Where(key => !normalizedDefinitionKeys.Contains(key))
            .ToList())
        {
            _state.State.Entries.Remove(staleKey);
            changed = true;
        }

        foreach (var definition in definitions)
        {
            changed |= UpsertDefinition(definition);
        }

        if (changed)
        {
            await _state.WriteStateAsync();
        }

        // MapToDto's default injects usable emergency team members into rosters that have no
        // stored members.
        return _state.State.Entries.Values
            .OrderBy(entry => entry.SortOrder)
            .ThenBy(entry => entry.DisplayName, StringComparer.OrdinalIgnoreCase)
            .Select(entry => MapToDto(entry))
            .ToList();
    }

    public Task<HeroScenarioRosterDto?> GetScenarioAsync(string scriptKey)
    {
        var normalizedScriptKey = HeroScenarioCatalog.NormalizeScriptKey(scriptKey);

        // A read can still change storage, because legacy normalization results are persisted by
        // PersistReadSideNormalizationAsync.
        var changed = NormalizeLegacySpecialEmergencyTeamState() | NormalizeLegacyCalreroTaskKeysState();

        // An unknown key yields null; a known roster with no members is returned with emergency
        // team members injected as defaults.
        HeroScenarioRosterDto? result = _state.State.Entries.TryGetValue(normalizedScriptKey, out var entry)
            ? MapToDto(entry)
            : null;
        return PersistReadSideNormalizationAsync(changed, result);
    }

    /// <summary>
    /// UpsertDefinition runs first so the entry exists for the indexer below, even for a brand-new
    /// script key. The version check only applies when the hero order actually differs. A save that
    /// repeats the stored order therefore succeeds even with a stale expectedVersion, and still
    /// persists any definition or normalization change.
    /// </summary>
    public async Task<HeroScenarioRosterDto> SaveScenarioRosterAsync(HeroScenarioCatalogItemDto definition, List<HeroScenarioMemberDto> members, int? expectedVersion)
    {
        var normalizedScriptKey = HeroScenarioCatalog.NormalizeScriptKey(definition.ScriptKey);
        var changed = UpsertDefinition(definition);
        changed |= NormalizeLegacySpecialEmergencyTeamState();
        changed |= NormalizeLegacyCalreroTaskKeysState();

        var entry = _state.State.Entries[normalizedScriptKey];
        // IsDefault members are the emergency team heroes that MapToDto injected into an empty
        // roster; dropping them keeps fallback heroes from being saved as real roster members.
        var nextMembers = members
            .Where(x => !x.IsDefault)
            .ToList();

        if (HasSameHeroOrder(entry.Members, nextMembers.Select(member => member.HeroId)))
        {
            if (changed)
            {
                await _state.WriteStateAsync();
            }

            // Passing false skips injection, so the caller sees exactly the stored members.
            return MapToDto(entry, false);
        }

        // A null expectedVersion skips the concurrency check entirely.
        if (expectedVersion.HasValue && expectedVersion.Value != entry.Version)
        {
            throw new InvalidOperationException($"Scenario '{normalizedScriptKey}' version conflict. Expected {expectedVersion.Value}, actual {entry.Version}.");
        }

        // DistinctBy keeps the first occurrence of each HeroId using the default string comparer,
        // so [x, y, x] becomes [x, y]. The order check above saw the undeduplicated list, so
        // saving [x, y, x] over stored [x, y] still counts as a change and bumps the version.
        entry.Members = nextMembers
            .DistinctBy(x => x.HeroId)
            .Select(MapToState)
            .ToList();

        // Version moves by one per effective change; clients send it back as expectedVersion on
        // their next save.
        entry.Version++;
        changed = true;

        if (changed)
        {
            await _state.WriteStateAsync();
        }

        _logger.LogInformation(
            "Saved scenario roster for {ScriptKey} with {MemberCount} heroes and version {Version}",
            normalizedScriptKey,
            entry.Members.Count,
            entry.Version);

        return MapToDto(entry, false);
    }

    public Task<HeroSpecialEmergencyTeamDto> GetSpecialEmergencyTeamAsync()
    {
        var changed = NormalizeLegacySpecialEmergencyTeamState();
        changed |= NormalizeLegacyCalreroTaskKeysState();

        // A team that was never created maps to an empty DTO rather than null.
        return PersistReadSideNormalizationAsync(changed, MapSpecialEmergencyTeamToDto(_state.State.SpecialEmergencyTeam));
    }

    /// <summary>
    /// Ids are trimmed, blanks dropped and duplicates removed case-insensitively, keeping the first
    /// spelling. Each remaining id must match an enabled, non-missing hero in availableHeroes,
    /// otherwise ResolveConfiguredHero throws. That happens before any member is written, so a bad
    /// id leaves the team unchanged.
    /// </summary>
    public async Task<HeroSpecialEmergencyTeamDto> SaveSpecialEmergencyTeamAsync(List<string> heroIds, List<HeroScenarioMemberDto> availableHeroes, int? expectedVersion)
    {
        var changed = NormalizeLegacySpecialEmergencyTeamState();
        changed |= NormalizeLegacyCalreroTaskKeysState();
        var team = GetOrCreateSpecialEmergencyTeamState();
        var nextHeroIds = heroIds
            .Where(x => !string.IsNullOrWhiteSpace(x))
            .Select(heroId => heroId.Trim())
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToList();

        // An identical order returns without a version check or bump, mirroring the roster save.
        if (HasSameHeroOrder(team.Members, nextHeroIds))
        {
            if (changed)
            {
                await _state.WriteStateAsync();
            }

            return MapSpecialEmergencyTeamToDto(team);
        }

        if (expectedVersion.HasValue && expectedVersion.Value != team.Version)
        {
            throw new InvalidOperationException($"Special emergency team version conflict. Expected {expectedVersion.Value}, actual {team.Version}.");
        }

        var resolvedMembers = nextHeroIds
            .Select(heroId => ResolveConfiguredHero(heroId, availableHeroes))
            .Where(hero => hero != null)
            .Select(hero => hero!)
            .ToList();

        team.Members = resolvedMembers.Select(MapToState).ToList();
        team.Version++;
        // An explicit save replaces any membership that came from migrating the old single default
        // hero, so the migration markers are cleared.
        team.LegacyMigrated = false;
        team.LegacySystemDefaultHeroId = null;
        changed = true;

        if (changed)
        {
            await _state.WriteStateAsync();
        }

        _logger.LogInformation(
            "Saved special emergency team with {MemberCount} heroes and version {Version}",
            team.Members.Count,
            team.Version);

        return MapSpecialEmergencyTeamToDto(team);
    }

    /// <summary>
    /// When a scene projection exists, the stored key is reconciled with the registry. It is kept
    /// if the registry is empty or lists it case-insensitively. Otherwise null is passed on, so the
    /// default scene key and then the first registration are used. Example: stored "old",
    /// registrations {"a", "b"}, default "b": the key becomes "b" and is written. Without a
    /// projection, settings are returned as stored, or as an empty DTO when absent.
    /// </summary>
    public async Task<UiMasterSceneSettingsDto> GetUiMasterSceneSettingsAsync()
    {
        var changed = NormalizeLegacySpecialEmergencyTeamState();
        changed |= NormalizeLegacyCalreroTaskKeysState();

        var settings = _state.State.UiMasterSceneSettings;
        var sceneProjection = await ResolveUiMasterSceneProjectionAsync();
        if (sceneProjection is not null)
        {
            // Settings are created when absent so a projected key has somewhere to be stored.
            settings ??= GetOrCreateUiMasterSceneSettingsState();
            var storedSceneKey = sceneProjection.Registrations.Count == 0
                || sceneProjection.Registrations.Any(registration =>
                    string.Equals(registration.SceneKey, NormalizeSceneKey(settings.SceneKey), StringComparison.OrdinalIgnoreCase))
                ? settings.SceneKey
                : null;
            // This can throw when no scene key can be resolved from the request, the default or
            // the registrations.
            var projectedSceneKey = ResolveProjectedUiMasterSceneKey(storedSceneKey, sceneProjection);
            if (!string.Equals(settings.SceneKey, projectedSceneKey, StringComparison.Ordinal))
            {
                settings.SceneKey = projectedSceneKey;
                changed = true;
            }
        }

        return await PersistReadSideNormalizationAsync(changed, MapUiMasterSceneSettingsToDto(settings));
    }

    /// <summary>
    /// Unlike the roster and team saves, the version check here runs before the no-change
    /// comparison, so a stale expectedVersion fails even when the submitted values equal the stored
    /// ones.
    /// </summary>
    public async Task<UiMasterSceneSettingsDto> SaveUiMasterSceneSettingsAsync(string sceneKey, string captainHeroId, List<string> supportHeroIds, int? expectedVersion)
    {
        var changed = NormalizeLegacySpecialEmergencyTeamState();
        changed |= NormalizeLegacyCalreroTaskKeysState();
        var settings = GetOrCreateUiMasterSceneSettingsState();
        var snapshot = await _presetTaskCatalogProvider.GetSnapshotAsync();
        var sceneProjection = snapshot.ResolveSceneProviderProjection(UiMasterSceneProvider);
        // The unavailable error is raised only when the provider yields no projection and the
        // catalog lists "ui-master" as disabled; a missing projection with no disabled entry falls
        // through to plain trimming.
        if (sceneProjection is null && snapshot.FindDisabledById("ui-master") is not null)
        {
            throw new InvalidOperationException(snapshot.Lookup("ui-master").BuildUnavailableMessage());
        }

        // Without a projection the scene key is only trimmed; with one it is defaulted and
        // validated against the registrations, which may throw.
        var normalizedSceneKey = sceneProjection is null
            ? NormalizeSceneKey(sceneKey)
            : ResolveProjectedUiMasterSceneKey(sceneKey, sceneProjection);
        // A null captainHeroId throws here on Trim; an empty string is stored as empty.
        var normalizedCaptainHeroId = captainHeroId.Trim();
        var normalizedSupportHeroIds = supportHeroIds
            .Where(x => !string.IsNullOrWhiteSpace(x))
            .Select(heroId => heroId.Trim())
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToList();

        if (expectedVersion.HasValue && expectedVersion.Value != settings.Version)
        {
            throw new InvalidOperationException($"UI Master scene settings version conflict. Expected {expectedVersion.Value}, actual {settings.Version}.");
        }

        var currentSceneKey = settings.SceneKey;
        var currentCaptainHeroId = settings.CaptainHeroId;
        var currentSupportHeroIds = settings.SupportHeroIds;
        // The scene key is compared exactly, while hero ids ignore case, and support heroes must
        // also match in order.
        var sameSceneKey = string.Equals(currentSceneKey, normalizedSceneKey, StringComparison.Ordinal);
        var sameCaptainHeroId = string.Equals(currentCaptainHeroId, normalizedCaptainHeroId, StringComparison.OrdinalIgnoreCase);
        var sameSupportHeroIds = currentSupportHeroIds.SequenceEqual(normalizedSupportHeroIds, StringComparer.OrdinalIgnoreCase);
        if (sameSceneKey
            && sameCaptainHeroId
            && sameSupportHeroIds)
        {
            if (changed)
            {
                await _state.WriteStateAsync();
            }

            return MapUiMasterSceneSettingsToDto(settings);
        }

        settings.SceneKey = normalizedSceneKey;
        settings.CaptainHeroId = normalizedCaptainHeroId;
        settings.SupportHeroIds = normalizedSupportHeroIds;
        settings.Version++;
        changed = true;

        if (changed)
        {
            await _state.WriteStateAsync();
        }

        _logger.LogInformation(
            "Saved UI Master scene settings with captain {CaptainHeroId}, {SupportCount} support heroes, scene key {SceneKey}, version {Version}",
            settings.CaptainHeroId,
            settings.SupportHeroIds.Count,
            settings.SceneKey,
            settings.Version);

        return MapUiMasterSceneSettingsToDto(settings);
    }

    public async Task<HeroScenarioMemberDto?> GetSystemDefaultHeroAsync()
    {
        var changed = NormalizeLegacySpecialEmergencyTeamState();
        changed |= NormalizeLegacyCalreroTaskKeysState();

        // Compatibility view of the older single default hero: the first team member that is
        // enabled, not missing and has a non-blank key, or null.
        HeroScenarioMemberDto? result = ResolveCompatibilityDefaultHero(_state.State.SpecialEmergencyTeam);
        return await PersistReadSideNormalizationAsync(changed, result);
    }

    /// <summary>
    /// The hero is resolved before any state is touched, so an unavailable id throws without side
    /// effects. A null or blank id empties the team. If the hero is already a member, the members
    /// stay as they are, passed through a DTO round trip. Otherwise the team becomes just that
    /// hero. Version is bumped and storage written on every call, even when membership is
    /// unchanged.
    /// </summary>
    public async Task SetSystemDefaultHeroAsync(string? heroId, List<HeroScenarioMemberDto> availableHeroes)
    {
        var nextSystemDefaultHero = ResolveConfiguredHero(heroId, availableHeroes);
        NormalizeLegacySpecialEmergencyTeamState();
        NormalizeLegacyCalreroTaskKeysState();
        var emergencyTeam = GetOrCreateSpecialEmergencyTeamState();
        var rewrittenMembers = nextSystemDefaultHero == null
            ? new List<HeroScenarioMemberDto>()
            : emergencyTeam.Members.Any(member => string.Equals(GetHeroKey(member), nextSystemDefaultHero.HeroId, StringComparison.OrdinalIgnoreCase))
                ? emergencyTeam.Members.Select(MapToDto).ToList()
                : [nextSystemDefaultHero];

        emergencyTeam.Members = rewrittenMembers.Select(MapToState).ToList();
        emergencyTeam.Version++;
        emergencyTeam.LegacyMigrated = false;
        emergencyTeam.LegacySystemDefaultHeroId = null;

        await _state.WriteStateAsync();
    }

    public async Task<int> RefreshHeroSummaryAsync(HeroScenarioMemberDto hero)
    {
        // Starts the count at 1 when normalization changed state, so the returned total includes
        // that change and the write below is triggered.
        var updated = NormalizeLegacySpecialEmergencyTeamState() | NormalizeLegacyCalreroTaskKeysState() ? 1 : 0;

        foreach (var entry in _state.State.Entries.Values)
        {
            // In scenarios only the first member whose key equals the hero id exactly, with
            // matching case, is refreshed.
            var member = entry.Members.FirstOrDefault(x => string.Equals(GetHeroKey(x), hero.HeroId, StringComparison.Ordinal));
            if (member is null)
            {
                continue;
            }

            var updatedState = MapToState(hero);
            // Only the six display fields are compared, so HeroId and HeroKey on scenario members
            // are left as stored.
            if (member.Name == updatedState.Name &&
                member.Icon == updatedState.Icon &&
                member.Description == updatedState.Description &&
                member.ExecutorType == updatedState.ExecutorType &&
                member.IsEnabled == updatedState.IsEnabled &&
                member.IsMissing == updatedState.IsMissing)
            {
                continue;
            }

            member.Name = updatedState.Name;
            member.Icon = updatedState.Icon;
            member.Description = updatedState.Description;
            member.ExecutorType = updatedState.ExecutorType;
            member.IsEnabled = updatedState.IsEnabled;
            member.IsMissing = updatedState.IsMissing;
            // Each scenario that changed gets its own version bump, so editors holding the old
            // version hit a conflict.
            entry.Version++;
            updated++;
        }

        // In the team, every member matching the id case-insensitively is refreshed, and
        // CopyHeroState also overwrites HeroId and HeroKey.
        if (_state.State.SpecialEmergencyTeam is { } emergencyTeam)
        {
            var updatedState = MapToState(hero);
            var teamUpdated = false;

            foreach (var member in emergencyTeam.Members.Where(member =>
                         string.Equals(GetHeroKey(member), hero.HeroId, StringComparison.OrdinalIgnoreCase)))
            {
                if (AreHeroStatesEquivalent(member, updatedState))
                {
                    continue;
                }

                CopyHeroState(member, updatedState);
                updated++;
                teamUpdated = true;
            }

            // The team version rises once however many of its members changed.
            if (teamUpdated)
            {
                emergencyTeam.Version++;
            }
        }

        if (updated > 0)
        {
            await _state.WriteStateAsync();
        }

        return updated;
    }

    /// <summary>
    /// A blank or whitespace id returns 0 before normalization runs. Otherwise the result counts
    /// removed members across all scenarios and the team, plus one if normalization changed state.
    /// Matching ignores case.
    /// </summary>
    public async Task<int> RemoveHeroAsync(string heroId)
    {
        var normalizedHeroId = heroId.Trim();
        if (string.IsNullOrWhiteSpace(normalizedHeroId))
        {
            return 0;
        }

        var updated = NormalizeLegacySpecialEmergencyTeamState() | NormalizeLegacyCalreroTaskKeysState() ? 1 : 0;

        foreach (var entry in _state.State.Entries.Values)
        {
            var removedCount = entry.Members.RemoveAll(x => string.Equals(GetHeroKey(x), normalizedHeroId, StringComparison.OrdinalIgnoreCase));
            if (removedCount > 0)
            {
                // Only scenarios that actually lost a member get a version bump.
                entry.Version++;
            }

            updated += removedCount;
        }

        if (_state.State.SpecialEmergencyTeam is { } emergencyTeam)
        {
            var removedCount = emergencyTeam.Members.RemoveAll(member =>
                string.Equals(GetHeroKey(member), normalizedHeroId, StringComparison.OrdinalIgnoreCase));
            if (removedCount > 0)
            {
                emergencyTeam.Version++;
                updated += removedCount;
            }
        }

        if (updated > 0)
        {
            await _state.WriteStateAsync();
        }

        return updated;
    }

    /// <summary>
    /// Returns whether the stored entry changed. A missing entry is created with Version 0 and no
    /// members. An existing one has only the fields that differ overwritten. Version and Members
    /// are never touched here, so catalog refreshes do not invalidate clients' expected versions.
    /// </summary>
    private bool UpsertDefinition(HeroScenarioCatalogItemDto definition)
    {
        var scriptKey = HeroScenarioCatalog.NormalizeScriptKey(definition.ScriptKey);

        if (!_state.State.Entries.TryGetValue(scriptKey, out var entry))
        {
            _state.State.Entries[scriptKey] = new HeroScenarioEntryState
            {
                ScriptKey = scriptKey,
                DisplayName = definition.DisplayName,
                DisplayNameKey = definition.DisplayNameKey,
                DisplayNames = new Dictionary<string, string>(definition.DisplayNames, StringComparer.OrdinalIgnoreCase),
                Description = definition.Description,
                DescriptionKey = definition.DescriptionKey,
                Descriptions = new Dictionary<string, string>(definition.Descriptions, StringComparer.OrdinalIgnoreCase),
                GroupKey = definition.GroupKey,
                SortOrder = definition.SortOrder,
                Icon = definition.Icon,
                PromptStageStyleKey = definition.PromptStageStyleKey,
                PromptStageStyleLabel = definition.PromptStageStyleLabel,
                PromptArtStyle = definition.PromptArtStyle,
                PromptDisplayMode = definition.PromptDisplayMode,
                PromptImageSummary = ClonePromptImageSummary(definition.PromptImageSummary),
                SceneBackgroundImageSlot = definition.SceneBackgroundImageSlot,
                Version = 0,
                Members = []
            };

            return true;
        }

        var changed = false;

        if (!string.Equals(entry.DisplayName, definition.DisplayName, StringComparison.Ordinal))
        {
            entry.DisplayName = definition.DisplayName;
            changed = true;
        }

        if (!string.Equals(entry.DisplayNameKey, definition.DisplayNameKey, StringComparison.Ordinal))
        {
            entry.DisplayNameKey = definition.DisplayNameKey;
            changed = true;
        }

        if (!DictionariesEqual(entry.DisplayNames, definition.DisplayNames))
        {
            entry.DisplayNames = new Dictionary<string, string>(definition.DisplayNames, StringComparer.OrdinalIgnoreCase);
            changed = true;
        }

        if (!string.Equals(entry.Description, definition.Description, StringComparison.Ordinal))
        {
            entry.Description = definition.Description;
            changed = true;
        }

        if (!string.Equals(entry.DescriptionKey, definition.DescriptionKey, StringComparison.Ordinal))
        {
            entry.DescriptionKey = definition.DescriptionKey;
            changed = true;
        }

        if (!DictionariesEqual(entry.Descriptions, definition.Descriptions))
        {
            entry.Descriptions = new Dictionary<string, string>(definition.Descriptions, StringComparer.OrdinalIgnoreCase);
            changed = true;
        }

        if (!string.Equals(entry.GroupKey, definition.GroupKey, StringComparison.Ordinal))
        {
            entry.GroupKey = definition.GroupKey;
            changed = true;
        }

        if (entry.SortOrder != definition.SortOrder)
        {
            entry.SortOrder = definition.SortOrder;
            changed = true;
        }

        if (!string.Equals(entry.Icon, definition.Icon, StringComparison.Ordinal))
        {
            entry.Icon = definition.Icon;
            changed = true;
        }

        if (!string.Equals(entry.PromptStageStyleKey, definition.PromptStageStyleKey, StringComparison.Ordinal))
        {
            entry.PromptStageStyleKey = definition.PromptStageStyleKey;
            changed = true;
        }

        if (!string.Equals(entry.PromptStageStyleLabel, definition.PromptStageStyleLabel, StringComparison.Ordinal))
        {
            entry.PromptStageStyleLabel = definition.PromptStageStyleLabel;
            changed = true;
        }

        if (!string.Equals(entry.PromptArtStyle, definition.PromptArtStyle, StringComparison.Ordinal))
        {
            entry.PromptArtStyle = definition.PromptArtStyle;
            changed = true;
        }

        if (!string.Equals(entry.PromptDisplayMode, definition.PromptDisplayMode, StringComparison.Ordinal))
        {
            entry.PromptDisplayMode = definition.PromptDisplayMode;
            changed = true;
        }

        if (!ArePromptImageSummariesEqual(entry.PromptImageSummary, definition.PromptImageSummary))
        {
            entry.PromptImageSummary = ClonePromptImageSummary(definition.PromptImageSummary);
            changed = true;
        }

        if (entry.SceneBackgroundImageSlot != definition.SceneBackgroundImageSlot)
        {
            entry.SceneBackgroundImageSlot = definition.SceneBackgroundImageSlot;
            changed = true;
        }

        return changed;
    }

    /// <summary>
    /// Equal when counts match and every left pair is found in right with an ordinal-equal value;
    /// key lookup uses whatever comparer right was built with.
    /// </summary>
    private static bool DictionariesEqual(IReadOnlyDictionary<string, string> left, IReadOnlyDictionary<string, string> right)
    {
        return left.Count == right.Count
            && left.All(pair => right.TryGetValue(pair.Key, out var value) && string.Equals(value, pair.Value, StringComparison.Ordinal));
    }

    /// <summary>
    /// A field-by-field copy, so stored state and returned DTOs never share a summary instance;
    /// null stays null.
    /// </summary>
    private static PromptImageSummaryDto? ClonePromptImageSummary(PromptImageSummaryDto? summary)
    {
        return summary is null
            ? null
            : new PromptImageSummaryDto
            {
                Status = summary.Status,
                Url = summary.Url,
                Alt = summary.Alt,
                Signature = summary.Signature,
                UpdatedAt = summary.UpdatedAt,
                StageStyleKey = summary.StageStyleKey,
                StageStyleLabel = summary.StageStyleLabel,
                ArtStyle = summary.ArtStyle,
                DisplayMode = summary.DisplayMode,
                PromptDirection = summary.PromptDirection,
                Source = summary.Source,
                ErrorMessage = summary.ErrorMessage
            };
    }

    /// <summary>
    /// Two nulls are equal and one null is unequal; otherwise all twelve fields must match, with
    /// strings compared ordinally.
    /// </summary>
    private static bool ArePromptImageSummariesEqual(PromptImageSummaryDto? left, PromptImageSummaryDto? right)
    {
        if (left is null && right is null)
        {
            return true;
        }

        if (left is null || right is null)
        {
            return false;
        }

        return string.Equals(left.Status, right.Status, StringComparison.Ordinal)
            && string.Equals(left.Url, right.Url, StringComparison.Ordinal)
            && string.Equals(left.Alt, right.Alt, StringComparison.Ordinal)
            && string.Equals(left.Signature, right.Signature, StringComparison.Ordinal)
            && left.UpdatedAt == right.UpdatedAt
            && string.Equals(left.StageStyleKey, right.StageStyleKey, StringComparison.Ordinal)
            && string.Equals(left.StageStyleLabel, right.StageStyleLabel, StringComparison.Ordinal)
            && string.Equals(left.ArtStyle, right.ArtStyle, StringComparison.Ordinal)
            && string.Equals(left.DisplayMode, right.DisplayMode, StringComparison.Ordinal)
            && string.Equals(left.PromptDirection, right.PromptDirection, StringComparison.Ordinal)
            && string.Equals(left.Source, right.Source, StringComparison.Ordinal)
            && string.Equals(left.ErrorMessage, right.ErrorMessage, StringComparison.Ordinal);
    }

    /// <summary>
    /// Builds a detached roster DTO. With injection on and no stored members, usable emergency team
    /// members are appended as defaults. If no image summary is stored but a stage style key is, a
    /// placeholder summary with status "unavailable" carrying the style fields is returned; with
    /// neither, the summary is null.
    /// </summary>
    private HeroScenarioRosterDto MapToDto(HeroScenarioEntryState entry, bool injectDefaultMember = true)
    {
        var members = entry.Members.Select(member => MapToDto(member)).ToList();

        if (injectDefaultMember && members.Count == 0)
        {
            members.AddRange(ResolveInjectedSpecialEmergencyTeamMembers(_state.State.SpecialEmergencyTeam));
        }

        return new HeroScenarioRosterDto
        {
            ScriptKey = entry.ScriptKey,
            DisplayName = entry.DisplayName,
            DisplayNameKey = entry.DisplayNameKey,
            DisplayNames = new Dictionary<string, string>(entry.DisplayNames, StringComparer.OrdinalIgnoreCase),
            Description = entry.Description,
            DescriptionKey = entry.DescriptionKey,
            Descriptions = new Dictionary<string, string>(entry.Descriptions, StringComparer.OrdinalIgnoreCase),
            GroupKey = entry.GroupKey,
            SortOrder = entry.SortOrder,
            Icon = entry.Icon,
            PromptStageStyleKey = entry.PromptStageStyleKey,
            PromptStageStyleLabel = entry.PromptStageStyleLabel,
            PromptArtStyle = entry.PromptArtStyle,
            PromptDisplayMode = entry.PromptDisplayMode,
            PromptImageSummary = ClonePromptImageSummary(entry.PromptImageSummary) ?? (entry.PromptStageStyleKey is null ? null : new PromptImageSummaryDto
            {
                Status = "unavailable",
                StageStyleKey = entry.PromptStageStyleKey,
                StageStyleLabel = entry.PromptStageStyleLabel,
                ArtStyle = entry.PromptArtStyle,
                DisplayMode = entry.PromptDisplayMode
            }),
            SceneBackgroundImageSlot = entry.SceneBackgroundImageSlot,
            Version = entry.Version,
            Members = members
        };
    }

    /// <summary>
    /// Stored roster members are always reported as non-default, with no fallback source.
    /// </summary>
    private static HeroScenarioMemberDto MapToDto(HeroScenarioMemberState member)
    {
        return new HeroScenarioMemberDto
        {
            HeroId = GetHeroKey(member),
            Name = member.Name,
            Icon = member.Icon,
            Description = member.Description,
            ExecutorType = member.ExecutorType,
            IsEnabled = member.IsEnabled,
            IsMissing = member.IsMissing,
            IsDefault = false,
            FallbackSource = null
        };
    }

    /// <summary>
    /// Marks the member as default with fallback source "system-default-hero";
    /// ResolveInjectedSpecialEmergencyTeamMembers then overwrites that source.
    /// </summary>
    private static HeroScenarioMemberDto MapToDto(HeroScenarioMemberState member, bool isDefault)
    {
        return new HeroScenarioMemberDto
        {
            HeroId = GetHeroKey(member),
            Name = member.Name,
            Icon = member.Icon,
            Description = member.Description,
            ExecutorType = member.ExecutorType,
            IsEnabled = member.IsEnabled,
            IsMissing = member.IsMissing,
            IsDefault = isDefault,
            FallbackSource = isDefault ? "system-default-hero" : null
        };
    }

    private static List<HeroScenarioMemberDto> ResolveInjectedSpecialEmergencyTeamMembers(HeroSpecialEmergencyTeamState? emergencyTeam)
    {
        if (emergencyTeam is null)
        {
            return [];
        }

        // Disabled, missing or keyless team members are never injected.
        return emergencyTeam.Members
            .Where(IsUsableConfiguredHero)
            .Select(member =>
            {
                var dto = MapToDto(member, isDefault: true);
                dto.FallbackSource = "special-emergency-team";
                return dto;
            })
            .ToList();
    }

    /// <summary>
    /// HeroId holds the parsed Guid only when the string is a non-empty Guid; otherwise it is
    /// Guid.Empty. The raw string is kept in HeroKey either way, and GetHeroKey prefers it.
    /// Example: "abc" gives HeroId Guid.Empty and HeroKey "abc".
    /// </summary>
    private static HeroScenarioMemberState MapToState(HeroScenarioMemberDto member)
    {
        var hasGuid = Guid.TryParse(member.HeroId, out var guid) && guid != Guid.Empty;
        return new HeroScenarioMemberState
        {
            HeroId = hasGuid ? guid : Guid.Empty,
            HeroKey = member.HeroId,
            Name = member.Name,
            Icon = member.Icon,
            Description = member.Description,
            ExecutorType = member.ExecutorType,
            IsEnabled = member.IsEnabled,
            IsMissing = member.IsMissing
        };
    }

    /// <summary>
    /// A null or blank id means "no hero" and returns null; a non-blank id that cannot be resolved
    /// throws, so callers can tell clearing apart from an invalid choice.
    /// </summary>
    private static HeroScenarioMemberDto? ResolveConfiguredHero(string? heroId, List<HeroScenarioMemberDto> availableHeroes)
    {
        if (string.IsNullOrWhiteSpace(heroId))
        {
            return null;
        }

        return TryResolveConfiguredHero(heroId, availableHeroes)
               ?? throw new InvalidOperationException($"Hero '{heroId}' is not available for default execution.");
    }

    private static HeroScenarioMemberDto? TryResolveConfiguredHero(string? heroId, List<HeroScenarioMemberDto> availableHeroes)
    {
        var normalizedHeroId = heroId?.Trim();
        if (string.IsNullOrWhiteSpace(normalizedHeroId))
        {
            return null;
        }

        // Matches the trimmed id case-insensitively and takes the first hero that is also enabled
        // and not missing.
        return availableHeroes.FirstOrDefault(hero =>
            string.Equals(hero.HeroId, normalizedHeroId, StringComparison.OrdinalIgnoreCase) &&
            hero.IsEnabled &&
            !hero.IsMissing);
    }

    /// <summary>
    /// Used by legacy migration: maps the stored hero and replaces its id with the legacy id
    /// string, returning null if either is absent.
    /// </summary>
    private static HeroScenarioMemberDto? MapConfiguredHero(string? heroId, HeroScenarioMemberState? hero)
    {
        if (string.IsNullOrWhiteSpace(heroId) || hero is null)
        {
            return null;
        }

        var mapped = MapToDto(hero);
        mapped.HeroId = heroId;
        return mapped;
    }

    private static HeroScenarioMemberDto CloneConfiguredHero(HeroScenarioMemberDto hero, bool isDefault)
    {
        return new HeroScenarioMemberDto
        {
            HeroId = hero.HeroId,
            Name = hero.Name,
            Icon = hero.Icon,
            Description = hero.Description,
            ExecutorType = hero.ExecutorType,
            IsEnabled = hero.IsEnabled,
            IsMissing = hero.IsMissing,
            IsDefault = isDefault
        };
    }

    /// <summary>
    /// A hero counts as usable when it exists, has a non-blank id, is enabled and is not missing.
    /// </summary>
    private static bool IsUsableConfiguredHero(HeroScenarioMemberDto? hero)
    {
        return hero is not null &&
               !string.IsNullOrWhiteSpace(hero.HeroId) &&
               hero.IsEnabled &&
               !hero.IsMissing;
    }

    private static bool IsUsableConfiguredHero(HeroScenarioMemberState? hero)
    {
        if (hero is null)
        {
            return false;
        }

        // Uses GetHeroKey, so a member with only a Guid and no HeroKey still has a usable key.
        return !string.IsNullOrWhiteSpace(GetHeroKey(hero)) &&
               hero.IsEnabled &&
               !hero.IsMissing;
    }

    private HeroSpecialEmergencyTeamState GetOrCreateSpecialEmergencyTeamState()
    {
        var state = _state.State;
        // The team is created lazily; callers that only read tolerate null instead of calling
        // this.
        state.SpecialEmergencyTeam ??= new HeroSpecialEmergencyTeamState();
        return _state.State.SpecialEmergencyTeam!;
    }

    private UiMasterSceneSettingsState GetOrCreateUiMasterSceneSettingsState()
    {
        var state = _state.State;
        state.UiMasterSceneSettings ??= new UiMasterSceneSettingsState();
        return _state.State.UiMasterSceneSettings!;
    }

    private async Task<PresetTaskSceneProviderProjection?> ResolveUiMasterSceneProjectionAsync()
    {
        return (await _presetTaskCatalogProvider.GetSnapshotAsync())
            .ResolveSceneProviderProjection(UiMasterSceneProvider);
    }

    /// <summary>
    /// The scene key is chosen by a fallback chain: the requested key, then the projection's
    /// default, then the first registration, each trimmed. If all are blank it throws. If
    /// registrations exist and none matches case-insensitively it throws too. The requested
    /// spelling is kept: " Ops " against registrations {"ops"} returns "Ops".
    /// </summary>
    private static string ResolveProjectedUiMasterSceneKey(string? requestedSceneKey, PresetTaskSceneProviderProjection sceneProjection)
    {
        var normalizedSceneKey = NormalizeSceneKey(requestedSceneKey);
        if (normalizedSceneKey.Length == 0)
        {
            normalizedSceneKey = NormalizeSceneKey(sceneProjection.DefaultSceneKey);
        }

        if (normalizedSceneKey.Length == 0)
        {
            normalizedSceneKey = NormalizeSceneKey(sceneProjection.Registrations.FirstOrDefault()?.SceneKey);
        }

        if (normalizedSceneKey.Length == 0)
        {
            throw new InvalidOperationException("UI Master scene settings do not have an active default scene registration.");
        }

        if (sceneProjection.Registrations.Count > 0
            && sceneProjection.Registrations.All(registration =>
                !string.Equals(registration.SceneKey, normalizedSceneKey, StringComparison.OrdinalIgnoreCase)))
        {
            throw new InvalidOperationException($"UI Master scene '{normalizedSceneKey}' is not supported by the active preset scene registry.");
        }

        return normalizedSceneKey;
    }

    private static string NormalizeSceneKey(string? sceneKey)
    {
        return string.IsNullOrWhiteSpace(sceneKey) ? string.Empty : sceneKey.Trim();
    }

    /// <summary>
    /// Lets read-only methods persist normalization side effects before returning their
    /// already-built value.
    /// </summary>
    private async Task<T> PersistReadSideNormalizationAsync<T>(bool changed, T value)
    {
        if (changed)
        {
            await _state.WriteStateAsync();
        }

        return value;
    }

    /// <summary>
    /// Migrates the older single system default hero into the team, but only when both its id and
    /// stored hero are present and the team is absent or empty; a non-empty team wins and the
    /// legacy hero is dropped. All four legacy fields are then cleared. The team version becomes at
    /// least 1 so clients holding 0 see a change.
    /// </summary>
    private bool NormalizeLegacySpecialEmergencyTeamState()
    {
        var changed = false;

        if (!string.IsNullOrWhiteSpace(_state.State.SystemDefaultHeroId) &&
            _state.State.SystemDefaultHero is not null)
        {
            if (_state.State.SpecialEmergencyTeam is null || _state.State.SpecialEmergencyTeam.Members.Count == 0)
            {
                var emergencyTeam = GetOrCreateSpecialEmergencyTeamState();
                var migratedHero = MapConfiguredHero(_state.State.SystemDefaultHeroId.Trim(), _state.State.SystemDefaultHero);
                if (migratedHero is not null)
                {
                    emergencyTeam.Members = [MapToState(migratedHero)];
                    emergencyTeam.LegacyMigrated = true;
                    emergencyTeam.LegacySystemDefaultHeroId = migratedHero.HeroId;
                    emergencyTeam.Version = Math.Max(emergencyTeam.Version, 1);
                    changed = true;
                }
            }
        }

        if (!string.IsNullOrWhiteSpace(_state.State.SystemDefaultHeroId))
        {
            _state.State.SystemDefaultHeroId = null;
            changed = true;
        }

        if (_state.State.SystemDefaultHero is not null)
        {
            _state.State.SystemDefaultHero = null;
            changed = true;
        }

        if (_state.State.SystemDefaultHeroes.Count > 0)
        {
            _state.State.SystemDefaultHeroes = [];
            changed = true;
        }

        if (_state.State.SystemDefaultHeroVersion != 0)
        {
            _state.State.SystemDefaultHeroVersion = 0;
            changed = true;
        }

        return changed;
    }

    private bool NormalizeLegacyCalreroTaskKeysState()
    {
        // Keys are collected first because the loop below removes and re-adds dictionary entries.
        var legacyKeys = _state.State.Entries.Keys
            .Where(HeroScenarioCatalog.IsLegacyCalreroTaskScriptKey)
            .ToList();
        if (legacyKeys.Count == 0)
        {
            return false;
        }

        // Each legacy entry is re-keyed with its group key normalized. On a clash the one with the
        // higher version survives, and a tie favors the legacy entry. Example: legacy v3 against
        // existing v2 replaces it; against existing v5 it is discarded. Any legacy key makes this
        // return true.
        foreach (var legacyKey in legacyKeys)
        {
            var entry = _state.State.Entries[legacyKey];
            _state.State.Entries.Remove(legacyKey);

            var normalizedKey = HeroScenarioCatalog.NormalizeScriptKey(legacyKey);
            entry.ScriptKey = normalizedKey;
            entry.GroupKey = HeroScenarioCatalog.NormalizeGroupKey(entry.GroupKey);

            if (!_state.State.Entries.TryGetValue(normalizedKey, out var target) || target.Version <= entry.Version)
            {
                _state.State.Entries[normalizedKey] = entry;
            }
        }

        return true;
    }

    private static HeroScenarioMemberDto? ResolveCompatibilityDefaultHero(HeroSpecialEmergencyTeamState? emergencyTeam)
    {
        if (emergencyTeam is null)
        {
            return null;
        }

        var first = emergencyTeam.Members.FirstOrDefault(IsUsableConfiguredHero);
        return first is not null ? MapToDto(first) : null;
    }

    private static HeroSpecialEmergencyTeamDto MapSpecialEmergencyTeamToDto(HeroSpecialEmergencyTeamState? emergencyTeam)
    {
        if (emergencyTeam is null)
        {
            // A missing team maps to an empty DTO rather than null.
            return new HeroSpecialEmergencyTeamDto();
        }

        return new HeroSpecialEmergencyTeamDto
        {
            Version = emergencyTeam.Version,
            Members = emergencyTeam.Members.Select(MapToDto).ToList(),
            LegacyMigrated = emergencyTeam.LegacyMigrated,
            LegacySystemDefaultHeroId = emergencyTeam.LegacySystemDefaultHeroId,
            Source = "special-emergency-team"
        };
    }

    private static UiMasterSceneSettingsDto MapUiMasterSceneSettingsToDto(UiMasterSceneSettingsState? settings)
    {
        if (settings is null)
        {
            // Missing settings map to an empty DTO; the support list is copied so callers cannot
            // edit stored state.
            return new UiMasterSceneSettingsDto();
        }

        return new UiMasterSceneSettingsDto
        {
            Version = settings.Version,
            SceneKey = settings.SceneKey,
            CaptainHeroId = settings.CaptainHeroId,
            SupportHeroIds = settings.SupportHeroIds.ToList()
        };
    }

    /// <summary>
    /// Copies every field including identity, so the target takes the source's HeroId and HeroKey
    /// as well.
    /// </summary>
    private static void CopyHeroState(HeroScenarioMemberState target, HeroScenarioMemberState source)
    {
        target.HeroId = source.HeroId;
        target.HeroKey = source.HeroKey;
        target.Name = source.Name;
        target.Icon = source.Icon;
        target.Description = source.Description;
        target.ExecutorType = source.ExecutorType;
        target.IsEnabled = source.IsEnabled;
        target.IsMissing = source.IsMissing;
    }

    /// <summary>
    /// Identity is compared through GetHeroKey, ordinally, so the raw Guid is not compared
    /// directly; the display and status fields must match too.
    /// </summary>
    private static bool AreHeroStatesEquivalent(HeroScenarioMemberState? left, HeroScenarioMemberState? right)
    {
        if (left is null && right is null)
        {
            return true;
        }

        if (left is null || right is null)
        {
            return false;
        }

        return string.Equals(GetHeroKey(left), GetHeroKey(right), StringComparison.Ordinal)
               && string.Equals(left.Name, right.Name, StringComparison.Ordinal)
               && string.Equals(left.Icon, right.Icon, StringComparison.Ordinal)
               && string.Equals(left.Description, right.Description, StringComparison.Ordinal)
               && left.ExecutorType == right.ExecutorType
               && left.IsEnabled == right.IsEnabled
               && left.IsMissing == right.IsMissing;
    }

    /// <summary>
    /// Requested ids are trimmed and blanks dropped before comparing; counts must match and keys
    /// must be equal case-insensitively at each position. Example: stored [A, B] matches [" a", "b
    /// "] but not [B, A].
    /// </summary>
    private static bool HasSameHeroOrder(
        IReadOnlyList<HeroScenarioMemberState> currentMembers,
        IEnumerable<string> requestedHeroIds)
    {
        var requested = requestedHeroIds
            .Where(heroId => !string.IsNullOrWhiteSpace(heroId))
            .Select(heroId => heroId.Trim())
            .ToList();
        if (currentMembers.Count != requested.Count)
        {
            return false;
        }

        for (var index = 0; index < currentMembers.Count; index++)
        {
            if (!string.Equals(
                    GetHeroKey(currentMembers[index]),
                    requested[index],
                    StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }
        }

        return true;
    }

    private static HeroScenarioMemberState MarkHeroMissing(HeroScenarioMemberState? hero, string heroId)
    {
        if (hero is null)
        {
            return new HeroScenarioMemberState
            {
                HeroId = Guid.Empty,
                HeroKey = heroId,
                Name = heroId,
                IsEnabled = false,
                IsMissing = true
            };
        }

        hero.IsEnabled = false;
        hero.IsMissing = true;
        hero.HeroKey = heroId;
        if (hero.HeroId == Guid.Empty)
        {
            hero.HeroKey = heroId;
        }

        return hero;
    }

    /// <summary>
    /// HeroKey takes precedence; otherwise the Guid's default string form is used, and an empty
    /// Guid gives an empty key.
    /// </summary>
    private static string GetHeroKey(HeroScenarioMemberState member)
    {
        if (!string.IsNullOrWhiteSpace(member.HeroKey))
        {
            return member.HeroKey!;
        }

        return member.HeroId != Guid.Empty ? member.HeroId.ToString() : string.Empty;
    }

    /// <summary>
    /// Ensures this grain is activated and ready to receive requests.
    /// </summary>
    public Task EnsureActivatedAsync()
    {
        // Any call activates the grain in Orleans, so completing immediately is enough.
        return Task.CompletedTask;
    }

    /// <summary>
    /// Applies a favorite's saved memberships to the live configuration. The favorite version,
    /// snapshot schema and command are checked first, and the catalog must exactly match the stored
    /// entries. A deep copy of state is edited and every reference problem collected. Emergency
    /// fallback rules are then enforced, and live versions are checked only if membership would
    /// actually change. The favorite itself is never modified.
    /// </summary>
    public async Task<HeroScenarioFavoriteApplyResult> ApplyHeroScenarioFavoriteAsync(HeroScenarioFavoriteApplyRequest request)
    {
        var favorite = FindFavorite(request.FavoriteId);
        CheckFavoriteVersion(favorite, request.ExpectedFavoriteVersion);
        var snapshot = favorite.Snapshot;

        if (snapshot == null
            || snapshot.SchemaVersion != 1
            || snapshot.ScenarioHeroIdsByKey == null
            || snapshot.FallbackHeroIds == null)
        {
            throw InvalidFavoriteReferences([
                new Dictionary<string, string> { ["reason"] = "unsupported-or-malformed-snapshot" }]);
        }

        if (request.Command == null
            || request.Command.Definitions == null
            || request.Command.ExpectedLive == null
            || request.Command.ExpectedLive.VersionsByKey == null
            || request.Command.AvailableHeroes == null)
        {
            throw new InvalidOperationException("favorite-configuration-conflict");
        }

        // Definitions are keyed by normalized script key; a blank key or two definitions
        // normalizing to the same key is a conflict.
        var definitions = new Dictionary<string, HeroScenarioCatalogItemDto>(StringComparer.Ordinal);
        foreach (var definition in request.Command.Definitions)
        {
            var key = HeroScenarioCatalog.NormalizeScriptKey(definition.ScriptKey);
            if (string.IsNullOrWhiteSpace(key) || !definitions.TryAdd(key, definition))
            {
                throw new InvalidOperationException("favorite-configuration-conflict");
            }
        }

        var currentScenarioKeys = _state.State.Entries.Keys.ToHashSet(StringComparer.Ordinal);
        var expectedKeys = definitions.Keys.ToHashSet(StringComparer.Ordinal);
        // "fallback.emergency-team" is a pseudo key that carries the team's version alongside the
        // scenario versions.
        expectedKeys.Add("fallback.emergency-team");
        // Stored entries must equal the catalog keys exactly, and the caller's version map must
        // cover exactly those keys plus the fallback key.
        if (!currentScenarioKeys.SetEquals(definitions.Keys)
            || !request.Command.ExpectedLive.VersionsByKey.Keys.ToHashSet(StringComparer.Ordinal).SetEquals(expectedKeys))
        {
            throw new InvalidOperationException("favorite-configuration-conflict");
        }

        // Live versions are captured before any candidate edits, for the optimistic check further
        // down.
        var currentVersions = _state.State.Entries.ToDictionary(x => x.Key, x => x.Value.Version, StringComparer.Ordinal);
        currentVersions["fallback.emergency-team"] = _state.State.SpecialEmergencyTeam?.Version ?? 0;
        // A JSON round trip with default options gives a deep copy, so candidate edits cannot
        // touch live state until it is persisted.
        var candidate = JsonSerializer.Deserialize<HeroScenarioConfigurationState>(
            JsonSerializer.Serialize(_state.State),
            (JsonSerializerOptions?)null)!;
        // preserved accumulates reference problems; if any exist after fallback resolution, the
        // apply aborts with them attached to the exception.
        var preserved = new List<Dictionary<string, string>>();
        var normalizedSnapshotKeys = new Dictionary<string, string>(StringComparer.Ordinal);
        foreach (var scenario in snapshot.ScenarioHeroIdsByKey)
        {
            var normalized = HeroScenarioCatalog.NormalizeScriptKey(scenario.Key);
            // When two snapshot keys normalize to the same key, both spellings are reported as a
            // collision.
            if (normalizedSnapshotKeys.TryGetValue(normalized, out var originalKey))
            {
                preserved.Add(new Dictionary<string, string>
                {
                    ["scenarioKey"] = originalKey,
                    ["normalizedScenarioKey"] = normalized,
                    ["reason"] = "normalized-key-collision"
                });
                preserved.Add(new Dictionary<string, string>
                {
                    ["scenarioKey"] = scenario.Key,
                    ["normalizedScenarioKey"] = normalized,
                    ["reason"] = "normalized-key-collision"
                });
            }
            else
            {
                normalizedSnapshotKeys.Add(normalized, scenario.Key);
            }

            // A snapshot scenario with no current definition or entry is recorded as
            // scene-not-found.
            if (!definitions.ContainsKey(normalized) || !candidate.Entries.ContainsKey(normalized))
            {
                preserved.Add(new Dictionary<string, string> { ["scenarioKey"] = scenario.Key, ["reason"] = "scene-not-found" });
            }
        }

        // Live scenarios the snapshot does not mention keep their members and are reported back
        // sorted.
        var preservedScenarioKeys = candidate.Entries.Keys.Where(x => !normalizedSnapshotKeys.ContainsKey(x)).Order().ToList();
        // Available heroes are indexed case-insensitively; a blank or duplicate id rejects the
        // whole request as a conflict.
        var available = new Dictionary<string, HeroScenarioMemberDto>(StringComparer.OrdinalIgnoreCase);
        foreach (var hero in request.Command.AvailableHeroes)
        {
            if (string.IsNullOrWhiteSpace(hero.HeroId) || !available.TryAdd(hero.HeroId, hero))
            {
                throw new InvalidOperationException("favorite-configuration-conflict");
            }
        }

        // Every candidate member matching a live hero gets its summary refreshed, including
        // members of scenarios the snapshot leaves alone.
        foreach (var entry in candidate.Entries.Values)
        {
            for (var index = 0; index < entry.Members.Count; index++)
            {
                if (available.TryGetValue(GetHeroKey(entry.Members[index]), out var live))
                {
                    entry.Members[index] = MapToState(live);
                }
            }
        }

        foreach (var scenario in snapshot.ScenarioHeroIdsByKey)
        {
            var key = HeroScenarioCatalog.NormalizeScriptKey(scenario.Key);
            // Keys that fail here were already recorded as scene-not-found in the first pass.
            if (!definitions.ContainsKey(key) || !candidate.Entries.TryGetValue(key, out var entry))
            {
                continue;
            }

            // Scenario rosters may contain disabled heroes; only unknown or missing ones are
            // errors.
            var resolved = ResolveFavoriteMembers(scenario.Value, available, false, key, preserved);
            entry.Members = resolved.Select(MapToState).ToList();
            // A scenario's version is bumped only when its key sequence differs from the live
            // roster.
            if (!entry.Members.Select(GetHeroKey).SequenceEqual(_state.State.Entries[key].Members.Select(GetHeroKey), StringComparer.OrdinalIgnoreCase))
            {
                entry.Version++;
            }
        }

        // The fallback requires usable heroes, so a disabled hero here is reported as
        // hero-unavailable.
        var resolvedFallback = ResolveFavoriteMembers(snapshot.FallbackHeroIds, available, true, "fallback.emergency-team", preserved);
        if (preserved.Count > 0)
        {
            throw InvalidFavoriteReferences(preserved);
        }

        var currentFallback = _state.State.SpecialEmergencyTeam?.Members.Select(GetHeroKey).ToList() ?? [];
        // Compares the snapshot's raw ids, not the resolved heroes, with the live team keys.
        var fallbackChanged = !currentFallback.SequenceEqual(snapshot.FallbackHeroIds, StringComparer.OrdinalIgnoreCase);
        // Even when membership is unchanged, an existing team is rewritten from the resolved
        // heroes, refreshing their summaries; an absent team that is unchanged stays absent.
        if (fallbackChanged || candidate.SpecialEmergencyTeam != null)
        {
            var fallback = candidate.SpecialEmergencyTeam ?? new HeroSpecialEmergencyTeamState();
            fallback.Members = resolvedFallback.Select(MapToState).ToList();
            if (fallbackChanged)
            {
                fallback.Version++;
                fallback.LegacyMigrated = false;
            }
            candidate.SpecialEmergencyTeam = fallback;
        }

        // Without at least one enabled, non-missing fallback member, each snapshot scenario may
        // only contain heroes it already has; any new hero raises fallback-required.
        if (candidate.SpecialEmergencyTeam?.Members.Any(x => x.IsEnabled && !x.IsMissing) != true)
        {
            foreach (var scenario in snapshot.ScenarioHeroIdsByKey)
            {
                var key = HeroScenarioCatalog.NormalizeScriptKey(scenario.Key);
                var oldIds = _state.State.Entries[key].Members.Select(GetHeroKey).ToHashSet(StringComparer.OrdinalIgnoreCase);
                if (scenario.Value.Any(heroId => !oldIds.Contains(heroId)))
                {
                    throw new InvalidOperationException("fallback-required");
                }
            }
        }

        var expectedVersions = request.Command.ExpectedLive.VersionsByKey;
        // Every live version, including the fallback pseudo key, must equal the caller's expected
        // value.
        var currentMatches = currentVersions.All(pair => expectedVersions.TryGetValue(pair.Key, out var version) && version == pair.Value);
        var scenarioChanged = candidate.Entries.Any(pair => !pair.Value.Members.Select(GetHeroKey).SequenceEqual(_state.State.Entries[pair.Key].Members.Select(GetHeroKey), StringComparer.OrdinalIgnoreCase));
        var fallbackIsChanged = !(candidate.SpecialEmergencyTeam?.Members.Select(GetHeroKey) ?? Array.Empty<string>()).SequenceEqual(currentFallback, StringComparer.OrdinalIgnoreCase);
        // Stale versions matter only when membership changes, so applying a favorite that matches
        // the live config succeeds regardless.
        if ((scenarioChanged || fallbackIsChanged) && !currentMatches)
        {
            throw new InvalidOperationException("favorite-configuration-conflict");
        }

        // Summary-only refreshes with no key changes are returned but not persisted.
        if (scenarioChanged || fallbackIsChanged)
        {
            await PersistFavoriteCandidateAsync(candidate);
        }

        var scenarios = new List<HeroScenarioRosterDto>();
        // Rosters are ordered by the supplied definitions' sort order and display name, not by
        // stored values.
        foreach (var entry in candidate.Entries.Values.OrderBy(x => definitions[x.ScriptKey].SortOrder).ThenBy(x => definitions[x.ScriptKey].DisplayName, StringComparer.OrdinalIgnoreCase))
        {
            scenarios.Add(MapToDto(entry, false));
        }

        return new HeroScenarioFavoriteApplyResult
        {
            Favorite = ToFavorite(favorite),
            Scenarios = scenarios,
            Fallback = MapSpecialEmergencyTeamToDto(candidate.SpecialEmergencyTeam),
            PreservedScenarioKeys = preservedScenarioKeys
        };
    }

    /// <summary>
    /// Keeps the order of the input ids and skips each bad one while recording why. Example: ids
    /// [a, zz] with zz unknown give [a], plus a hero-not-found error for zz under the given
    /// scenario key.
    /// </summary>
    private static List<HeroScenarioMemberDto> ResolveFavoriteMembers(
        IEnumerable<string> ids,
        IReadOnlyDictionary<string, HeroScenarioMemberDto> heroes,
        bool requireUsable,
        string scenarioKey,
        List<Dictionary<string, string>> referenceErrors)
    {
        var result = new List<HeroScenarioMemberDto>();
        foreach (var id in ids)
        {
            if (string.IsNullOrWhiteSpace(id) || !heroes.TryGetValue(id, out var hero) || hero.IsMissing)
            {
                referenceErrors.Add(new Dictionary<string, string>
                {
                    ["scenarioKey"] = scenarioKey,
                    ["heroId"] = id ?? string.Empty,
                    ["reason"] = "hero-not-found"
                });
                continue;
            }

            if (requireUsable && !hero.IsEnabled)
            {
                referenceErrors.Add(new Dictionary<string, string>
                {
                    ["scenarioKey"] = scenarioKey,
                    ["heroId"] = id,
                    ["reason"] = "hero-unavailable"
                });
                continue;
            }

            result.Add(hero);
        }

        return result;
    }

    private static Volo.Abp.BusinessException InvalidFavoriteReferences(List<Dictionary<string, string>> references)
    {
        // An ABP business exception with code favorite-invalid-reference, logged at warning level,
        // carrying the collected problems under the "references" data key.
        return new Volo.Abp.BusinessException(
                "favorite-invalid-reference",
                "Saved favorite references do not match the current catalog or hero availability.",
                logLevel: Microsoft.Extensions.Logging.LogLevel.Warning)
            .WithData("references", references);
    }

    /// <summary>
    /// Created on first access for state that was persisted without any favorites.
    /// </summary>
    private Dictionary<string, HeroScenarioFavoriteState> FavoritesById => _state.State.FavoritesById ??= new Dictionary<string, HeroScenarioFavoriteState>(StringComparer.Ordinal);

    public Task<List<HeroScenarioFavoriteSummaryDto>> ListHeroScenarioFavoritesAsync()
    {
        // Newest UpdatedAt first, then name ignoring case, then id, so the order is stable.
        return Task.FromResult(FavoritesById.Values.OrderByDescending(x => x.UpdatedAt).ThenBy(x => x.Name, StringComparer.OrdinalIgnoreCase).ThenBy(x => x.Id, StringComparer.Ordinal).Select(x => new HeroScenarioFavoriteSummaryDto
        {
            Id = x.Id,
            Name = x.Name,
            Version = x.Version,
            CreatedAt = x.CreatedAt,
            UpdatedAt = x.UpdatedAt,
            ScenarioKeys = x.Snapshot.ScenarioHeroIdsByKey.Keys.Order().ToList(),
            FallbackHeroCount = x.Snapshot.FallbackHeroIds.Count
        }).ToList());
    }

    /// <summary>
    /// An unknown id throws KeyNotFoundException from FindFavorite instead of producing null.
    /// </summary>
    public Task<HeroScenarioFavoriteDto?> GetHeroScenarioFavoriteAsync(string id) => Task.FromResult<HeroScenarioFavoriteDto?>(ToFavorite(FindFavorite(id)));

    /// <summary>
    /// The checks run in order: name validity, case-insensitive duplicate name, count limit, live
    /// version match inside CaptureFavorite, then snapshot size; any failure leaves state
    /// untouched.
    /// </summary>
    public async Task<HeroScenarioFavoriteDto> CreateHeroScenarioFavoriteAsync(string name, HeroScenarioFavoriteCommandDto command)
    {
        name = ValidateFavoriteName(name);
        if (FavoritesById.Values.Any(x => string.Equals(x.Name, name, StringComparison.OrdinalIgnoreCase))) throw new InvalidOperationException("favorite-duplicate-name");
        if (FavoritesById.Count >= FavoriteLimit) throw new InvalidOperationException("favorite-limit-exceeded");
        var now = DateTime.UtcNow;
        // The id is a new Guid in "D" format and the version starts at 1.
        var favorite = new HeroScenarioFavoriteState { Id = Guid.NewGuid().ToString("D"), Name = name, Version = 1, CreatedAt = now, UpdatedAt = now, Snapshot = CaptureFavorite(command) };
        CheckSnapshotSize(favorite.Snapshot);
        // The candidate shares the live sections but has its own favorites dictionary, so a failed
        // write leaves the live favorites unchanged.
        var candidate = CreateFavoriteCandidate();
        candidate.FavoritesById.Add(favorite.Id, favorite);
        await PersistFavoriteCandidateAsync(candidate);
        return ToFavorite(favorite);
    }

    public async Task<HeroScenarioFavoriteDto> RenameHeroScenarioFavoriteAsync(string id, string name, int expectedVersion)
    {
        // The version is checked before the name is validated.
        var favorite = FindFavorite(id); CheckFavoriteVersion(favorite, expectedVersion); name = ValidateFavoriteName(name);
        // The favorite's own id is excluded from the duplicate check, so a rename that only
        // changes case passes here.
        if (FavoritesById.Values.Any(x => x.Id != id && string.Equals(x.Name, name, StringComparison.OrdinalIgnoreCase))) throw new InvalidOperationException("favorite-duplicate-name");
        // An identical name, compared with case, returns without a write or a version bump.
        if (favorite.Name == name) return ToFavorite(favorite);
        // The stored favorite object is shared with the live dictionary, so it is cloned before
        // editing.
        var next = CloneFavorite(favorite); next.Name = name; next.Version++; next.UpdatedAt = DateTime.UtcNow;
        var candidate = CreateFavoriteCandidate(); candidate.FavoritesById[id] = next; await PersistFavoriteCandidateAsync(candidate); return ToFavorite(next);
    }

    public async Task<HeroScenarioFavoriteDto> UpdateHeroScenarioFavoriteAsync(string id, int expectedVersion, HeroScenarioFavoriteCommandDto command)
    {
        // Capturing requires the caller's view of live versions to match, so a stale view cannot
        // overwrite a favorite.
        var favorite = FindFavorite(id); CheckFavoriteVersion(favorite, expectedVersion); var snapshot = CaptureFavorite(command); CheckSnapshotSize(snapshot);
        // An unchanged snapshot returns the favorite without bumping its version.
        if (AreFavoriteSnapshotsEqual(snapshot, favorite.Snapshot)) return ToFavorite(favorite);
        var next = CloneFavorite(favorite); next.Snapshot = snapshot; next.Version++; next.UpdatedAt = DateTime.UtcNow;
        var candidate = CreateFavoriteCandidate(); candidate.FavoritesById[id] = next; await PersistFavoriteCandidateAsync(candidate); return ToFavorite(next);
    }

    public async Task DeleteHeroScenarioFavoriteAsync(string id, int expectedVersion)
    {
        CheckFavoriteVersion(FindFavorite(id), expectedVersion);
        var candidate = CreateFavoriteCandidate(); candidate.FavoritesById.Remove(id); await PersistFavoriteCandidateAsync(candidate);
    }

    /// <summary>
    /// Equal when schema, ordered fallback ids and each scenario's ordered ids match, ids ignoring
    /// case; scenario keys are looked up with right's comparer.
    /// </summary>
    private static bool AreFavoriteSnapshotsEqual(HeroScenarioFavoriteSnapshotState left, HeroScenarioFavoriteSnapshotState right)
    {
        return left.SchemaVersion == right.SchemaVersion
            && left.FallbackHeroIds.SequenceEqual(right.FallbackHeroIds, StringComparer.OrdinalIgnoreCase)
            && left.ScenarioHeroIdsByKey.Count == right.ScenarioHeroIdsByKey.Count
            && left.ScenarioHeroIdsByKey.All(pair => right.ScenarioHeroIdsByKey.TryGetValue(pair.Key, out var heroIds)
                && pair.Value.SequenceEqual(heroIds, StringComparer.OrdinalIgnoreCase));
    }

    /// <summary>
    /// A shallow copy: every section except favorites is the same object as live state, and only
    /// the favorites dictionary is new.
    /// </summary>
    private HeroScenarioConfigurationState CreateFavoriteCandidate()
    {
        return new HeroScenarioConfigurationState
        {
            Entries = _state.State.Entries,
            SystemDefaultHeroId = _state.State.SystemDefaultHeroId,
            SystemDefaultHero = _state.State.SystemDefaultHero,
            SystemDefaultHeroes = _state.State.SystemDefaultHeroes,
            SystemDefaultHeroVersion = _state.State.SystemDefaultHeroVersion,
            SpecialEmergencyTeam = _state.State.SpecialEmergencyTeam,
            UiMasterSceneSettings = _state.State.UiMasterSceneSettings,
            FavoritesById = new Dictionary<string, HeroScenarioFavoriteState>(FavoritesById, StringComparer.Ordinal)
        };
    }

    /// <summary>
    /// Swaps in the candidate and writes it. On failure the previous object is restored and state
    /// is re-read from storage to resynchronize. If that re-read also fails, deactivation is
    /// requested so a later activation reloads from storage. The original write exception is always
    /// rethrown.
    /// </summary>
    private async Task PersistFavoriteCandidateAsync(HeroScenarioConfigurationState candidate)
    {
        var previous = _state.State;
        _state.State = candidate;
        try
        {
            await _state.WriteStateAsync();
        }
        catch
        {
            _state.State = previous;
            try
            {
                await _state.ReadStateAsync();
            }
            catch
            {
                RequestDeactivationAfterUnrecoverableStorageFailure();
            }

            throw;
        }
    }

    /// <summary>
    /// When set, this is invoked instead of DeactivateOnIdle after an unrecoverable storage
    /// failure.
    /// </summary>
    internal Action? DeactivationRequestedForTesting { get; set; }

    private void RequestDeactivationAfterUnrecoverableStorageFailure()
    {
        var testingHook = DeactivationRequestedForTesting;
        if (testingHook != null)
        {
            testingHook();
            return;
        }

        DeactivateOnIdle();
    }

    /// <summary>
    /// Copies the snapshot's lists and dictionary, so edits to the clone do not reach the stored
    /// favorite.
    /// </summary>
    private static HeroScenarioFavoriteState CloneFavorite(HeroScenarioFavoriteState favorite) => new()
    {
        Id = favorite.Id,
        Name = favorite.Name,
        Version = favorite.Version,
        CreatedAt = favorite.CreatedAt,
        UpdatedAt = favorite.UpdatedAt,
        Snapshot = new HeroScenarioFavoriteSnapshotState
        {
            SchemaVersion = favorite.Snapshot.SchemaVersion,
            ScenarioHeroIdsByKey = favorite.Snapshot.ScenarioHeroIdsByKey.ToDictionary(x => x.Key, x => x.Value.ToList(), StringComparer.Ordinal),
            FallbackHeroIds = favorite.Snapshot.FallbackHeroIds.ToList()
        }
    };

    private HeroScenarioFavoriteSnapshotState CaptureFavorite(HeroScenarioFavoriteCommandDto? command)
    {
        // Built exactly like the map in the apply path, including the fallback pseudo key.
        var versions = _state.State.Entries.ToDictionary(x => x.Key, x => x.Value.Version, StringComparer.Ordinal);
        versions["fallback.emergency-team"] = _state.State.SpecialEmergencyTeam?.Version ?? 0;
        // The caller's version map must have the same keys and values as live state; a missing map
        // is treated as a conflict.
        if (command?.ExpectedLive?.VersionsByKey == null || !VersionMapsEqual(command.ExpectedLive.VersionsByKey, versions))
            throw new InvalidOperationException("favorite-configuration-conflict");
        // Records each scenario's member keys in order and the team's member keys, or an empty
        // list when there is no team.
        return new HeroScenarioFavoriteSnapshotState
        {
            ScenarioHeroIdsByKey = _state.State.Entries.ToDictionary(x => x.Key, x => x.Value.Members.Select(GetHeroKey).ToList(), StringComparer.Ordinal),
            FallbackHeroIds = _state.State.SpecialEmergencyTeam?.Members.Select(GetHeroKey).ToList() ?? []
        };
    }

    private HeroScenarioFavoriteState FindFavorite(string id)
    {
        if (!FavoritesById.TryGetValue(id, out var favorite))
        {
            throw new KeyNotFoundException("favorite-not-found");
        }

        return favorite;
    }
    /// <summary>
    /// Favorite versions are always checked strictly; there is no optional skip as in the roster
    /// saves.
    /// </summary>
    private static void CheckFavoriteVersion(HeroScenarioFavoriteState favorite, int expectedVersion) { if (favorite.Version != expectedVersion) throw new InvalidOperationException("favorite-conflict"); }

    /// <summary>
    /// Maps are equal when counts match and every left key has the same value in right.
    /// </summary>
    private static bool VersionMapsEqual(IReadOnlyDictionary<string,int> left, IReadOnlyDictionary<string,int> right) => left.Count == right.Count && left.All(x => right.TryGetValue(x.Key, out var v) && v == x.Value);

    /// <summary>
    /// Null becomes empty and the name is trimmed; a blank name or one longer than
    /// FavoriteNameLimit throws. Example: "  Raid  " becomes "Raid".
    /// </summary>
    private static string ValidateFavoriteName(string name) => string.IsNullOrWhiteSpace(name = name?.Trim() ?? string.Empty) || name.Length > FavoriteNameLimit ? throw new ArgumentException("favorite-invalid-name") : name;

    /// <summary>
    /// Measured with default serializer options on the state object, not on the DTO.
    /// </summary>
    private static void CheckSnapshotSize(HeroScenarioFavoriteSnapshotState snapshot) { if (JsonSerializer.SerializeToUtf8Bytes(snapshot).Length > FavoriteSnapshotLimitBytes) throw new InvalidOperationException("favorite-limit-exceeded"); }

    /// <summary>
    /// Copies all lists, so callers cannot modify stored favorite snapshots through the returned
    /// DTO.
    /// </summary>
    private static HeroScenarioFavoriteDto ToFavorite(HeroScenarioFavoriteState x) => new()
    {
        Id = x.Id,
        Name = x.Name,
        Version = x.Version,
        CreatedAt = x.CreatedAt,
        UpdatedAt = x.UpdatedAt,
        Snapshot = new HeroScenarioFavoriteSnapshotDto
        {
            SchemaVersion = x.Snapshot.SchemaVersion,
            ScenarioHeroIdsByKey = x.Snapshot.ScenarioHeroIdsByKey.ToDictionary(y => y.Key, y => new HeroScenarioFavoriteHeroIdsDto { HeroIds = y.Value.ToList() }, StringComparer.Ordinal),
            FallbackHeroIds = x.Snapshot.FallbackHeroIds.ToList()
        }
    };

    private sealed class EmptyPresetTaskCatalogProvider : IPresetTaskCatalogProvider
    {
        public static EmptyPresetTaskCatalogProvider Instance { get; } = new();

        public Task<PresetTaskCatalogSnapshot> GetSnapshotAsync(CancellationToken cancellationToken = default)
        {
            return Task.FromResult(new PresetTaskCatalogSnapshot(
                string.Empty,
                string.Empty,
                Array.Empty<PresetTaskDefinition>(),
                Array.Empty<PresetTaskDisabledDefinition>(),
                null));
        }

        public IReadOnlyList<PresetTaskEffectiveGroup> GetEffectiveGroups()
        {
            return Array.Empty<PresetTaskEffectiveGroup>();
        }
    }
}
