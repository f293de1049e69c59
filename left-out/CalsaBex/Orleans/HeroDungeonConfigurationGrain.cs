/*
 * Keeps one persisted configuration record for hero dungeons: a roster entry per normalized script
 * key, a special emergency team, and UI master scene settings, all inside the single state object
 * loaded into _state. Public operations other than activation first run
 * NormalizeLegacySpecialEmergencyTeamState, which moves the old single system-default-hero fields
 * into the emergency team and then clears them. Mutations change _state.State in place, and each
 * call writes at most once, only when something changed. Rosters, the team and the scene settings
 * each carry a Version counter that saves compare against an optional expectedVersion and bump on
 * a real change. Heroes are matched by the string that GetHeroKey derives, not by the raw GUID
 * field.
 */
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.Application.Services;
using CalsaBex.Orleans.State;
using Microsoft.Extensions.Logging;
using Orleans;
using Orleans.Runtime;

namespace CalsaBex.Orleans;

internal sealed class HeroDungeonConfigurationGrain : Grain, IHeroDungeonConfigurationGrain
{
    private readonly ILogger<HeroDungeonConfigurationGrain> _logger;
    /// <summary>
    /// The single persisted record, named "hero-dungeon-config" in the "Default" storage provider;
    /// every method edits _state.State directly, and nothing reaches storage until WriteStateAsync
    /// is awaited.
    /// </summary>
    private readonly IPersistentState<HeroDungeonConfigurationState> _state;
    /// <summary>
    /// Provider name passed to the catalog snapshot to look up the scene projection used for UI
    /// master scene keys.
    /// </summary>
    private const string UiMasterSceneProvider = "hero-ui-master-scene";
    /// <summary>
    /// Never null after construction, so the scene methods can call it without checks.
    /// </summary>
    private readonly IPresetTaskCatalogProvider _presetTaskCatalogProvider;

    public HeroDungeonConfigurationGrain(
        ILogger<HeroDungeonConfigurationGrain> logger,
        [PersistentState("hero-dungeon-config", "Default")] IPersistentState<HeroDungeonConfigurationState> state,
        IPresetTaskCatalogProvider? presetTaskCatalogProvider = null)
    {
        _logger = logger;
        _state = state;
        // The optional parameter defaults to null, and then the empty provider below stands in.
        _presetTaskCatalogProvider = presetTaskCatalogProvider ?? EmptyPresetTaskCatalogProvider.Instance;
    }

    public override async Task OnActivateAsync(CancellationToken cancellationToken)
    {
        // Adds nothing beyond the base activation.
        await base.OnActivateAsync(cancellationToken);
    }

    /// <summary>
    /// Makes the stored entries match the given definitions exactly. For example, stored {a, b}
    /// with definitions [b, c] removes a, updates b's metadata while keeping its members, and
    /// creates c with version 0 and no members. Entries that stay keep their rosters. A single
    /// write covers removals, upserts and legacy cleanup, and the result is sorted by SortOrder and
    /// then by DisplayName ignoring case.
    /// </summary>
    public async Task<List<HeroDungeonRosterDto>> EnsureCatalogAsync(List<HeroDungeonCatalogItemDto> definitions)
    {
        // Built with ordinal comparison, so a stored key is kept only when it equals a normalized
        // definition key exactly.
        var normalizedDefinitionKeys = definitions
            .Select(definition => HeroDungeonCatalog.NormalizeScriptKey(definition.ScriptKey))
            .ToHashSet(StringComparer.Ordinal);
        // Runs first so that any legacy cleanup is saved by the same single write below.
        var changed = NormalizeLegacySpecialEmergencyTeamState();
        // The key list is copied with ToList before removal, because removing from a dictionary
        // while enumerating it throws.
        foreach (var key in _state.State.Entries.Keys.Where(key => !normalizedDefinitionKeys.Contains(key)).ToList())
        {
            _state.State.Entries.Remove(key);
            changed = true;
        }

        foreach (var definition in definitions)
        {
            // The compound `|=` still evaluates UpsertDefinition after changed is already true, so
            // every definition is applied. If two definitions normalize to the same key, the later
            // one's metadata wins.
            changed |= UpsertDefinition(definition);
        }

        if (changed)
        {
            await _state.WriteStateAsync();
        }

        // Mapping uses the default injectDefaultMember, so an entry with no members reports the
        // usable emergency-team heroes as its fallback members.
        return _state.State.Entries.Values
            .OrderBy(x => x.SortOrder)
            .ThenBy(x => x.DisplayName, StringComparer.OrdinalIgnoreCase)
            .Select(entry => MapToDto(entry))
            .ToList();
    }

    /// <summary>
    /// Returns null when no entry exists for the normalized key. A read can still write when legacy
    /// fields were present.
    /// </summary>
    public Task<HeroDungeonRosterDto?> GetDungeonAsync(string scriptKey)
    {
        var normalizedKey = HeroDungeonCatalog.NormalizeScriptKey(scriptKey);
        var changed = NormalizeLegacySpecialEmergencyTeamState();
        HeroDungeonRosterDto? result = _state.State.Entries.TryGetValue(normalizedKey, out var entry)
            ? MapToDto(entry)
            : null;

        // Writes only when the legacy normalization changed something, then hands back the already
        // mapped result.
        return PersistReadSideNormalizationAsync(changed, result);
    }

    /// <summary>
    /// Upserts the definition, then replaces the roster with the submitted heroes in their given
    /// order. An unchanged order skips the version check. A real change needs a matching
    /// expectedVersion, or none, and bumps Version by one.
    /// </summary>
    public async Task<HeroDungeonRosterDto> SaveDungeonRosterAsync(
        HeroDungeonCatalogItemDto definition,
        List<HeroDungeonMemberDto> members,
        int? expectedVersion)
    {
        var normalizedScriptKey = HeroDungeonCatalog.NormalizeScriptKey(definition.ScriptKey);

        // Must run before the indexer below, because it creates the entry when the key is new.
        var changed = UpsertDefinition(definition);

        var legacyMigrated = NormalizeLegacySpecialEmergencyTeamState();

        // Cannot miss: UpsertDefinition has just ensured this key exists.
        var entry = _state.State.Entries[normalizedScriptKey];
        // Members flagged IsDefault are dropped. That flag is how MapToDto marks injected
        // emergency-team heroes, so a roster echoed back by a client never stores its fallback
        // heroes as real members.
        var effectiveMembers = members
            .Where(x => !x.IsDefault)
            .ToList();

        // Compares the trimmed, non-blank ids position by position, ignoring case, before
        // deduplication. A stored [A] against a request [A, A] therefore counts as a change.
        if (HasSameHeroOrder(entry.Members, effectiveMembers.Select(member => member.HeroId)))
        {
            // A metadata update or legacy cleanup is still saved here, but without a version bump,
            // so it does not affect later optimistic checks.
            if (changed || legacyMigrated)
            {
                await _state.WriteStateAsync();
            }

            // Injection is turned off so the caller sees exactly what is stored; an empty roster
            // stays empty.
            return MapToDto(entry, injectDefaultMember: false);
        }

        // Only checked when the roster actually changes; a null expectedVersion skips the check.
        // For example, expected 3 with stored version 4 throws, and nothing is written.
        if (expectedVersion.HasValue && expectedVersion.Value != entry.Version)
        {
            throw new InvalidOperationException(
                $"Dungeon '{normalizedScriptKey}' version conflict. Expected {expectedVersion.Value}, actual {entry.Version}.");
        }

        // DistinctBy uses default string equality on HeroId, so only exact duplicates are dropped,
        // and the first occurrence keeps its position.
        entry.Members = effectiveMembers
            .DistinctBy(x => x.HeroId)
            .Select(MapToState)
            .ToList();
        entry.Version++;
        changed = true;

        if (changed)
        {
            await _state.WriteStateAsync();
        }

        // Logged after the write succeeds; a failed write throws before this point.
        _logger.LogInformation(
            "Saved dungeon roster for {ScriptKey} with {MemberCount} heroes and version {Version}",
            normalizedScriptKey,
            entry.Members.Count,
            entry.Version);

        return MapToDto(entry, injectDefaultMember: false);
    }

    /// <summary>
    /// Yields an empty default DTO when no team exists yet, and writes only if legacy cleanup
    /// changed state.
    /// </summary>
    public Task<HeroSpecialEmergencyTeamDto> GetSpecialEmergencyTeamAsync()
    {
        var changed = NormalizeLegacySpecialEmergencyTeamState();
        return PersistReadSideNormalizationAsync(changed, MapSpecialEmergencyTeamToDto(_state.State.SpecialEmergencyTeam));
    }

    /// <summary>
    /// Replaces the emergency team with heroes taken from availableHeroes, in the requested order.
    /// The version rule matches roster saves: an unchanged order returns before the version is
    /// checked.
    /// </summary>
    public async Task<HeroSpecialEmergencyTeamDto> SaveSpecialEmergencyTeamAsync(
        List<string> heroIds,
        List<HeroDungeonMemberDto> availableHeroes,
        int? expectedVersion)
    {
        var changed = NormalizeLegacySpecialEmergencyTeamState();

        // Creating the team here only affects memory; on the no-op path it is persisted only if
        // legacy cleanup also forces a write.
        var team = GetOrCreateSpecialEmergencyTeamState();
        // Ids are trimmed, blanks are dropped, and duplicates are removed ignoring case, keeping
        // the first. For example, [" h1 ", "H1", "", "h2"] becomes ["h1", "h2"].
        var validatedHeroIds = heroIds
            .Where(x => !string.IsNullOrWhiteSpace(x))
            .Select(x => x.Trim())
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToList();

        if (HasSameHeroOrder(team.Members, validatedHeroIds))
        {
            if (changed)
            {
                await _state.WriteStateAsync();
            }

            return MapSpecialEmergencyTeamToDto(team);
        }

        if (expectedVersion.HasValue && expectedVersion.Value != team.Version)
        {
            throw new InvalidOperationException(
                $"Special emergency team version conflict. Expected {expectedVersion.Value}, actual {team.Version}.");
        }

        // ResolveConfiguredHero throws for any id that is not an enabled, present hero in
        // availableHeroes. One unknown id aborts the whole save before the team is touched.
        var resolvedMembers = validatedHeroIds
            .Select(heroId => ResolveConfiguredHero(heroId, availableHeroes))
            .Where(hero => hero is not null)
            .Select(hero => hero!)
            .ToList();

        // Stored members are snapshots of the available-hero DTOs, so later profile changes reach
        // them only through RefreshHeroSummaryAsync.
        team.Members = resolvedMembers.Select(MapToState).ToList();
        team.Version++;
        // An explicit save replaces any migrated team, so the legacy markers are cleared.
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
    /// Reads the UI master scene settings. When the preset catalog offers a scene projection, a
    /// stored key that is empty or no longer registered is replaced by the projection's default or
    /// first scene, and the result is persisted.
    /// </summary>
    public async Task<UiMasterSceneSettingsDto> GetUiMasterSceneSettingsAsync()
    {
        var changed = NormalizeLegacySpecialEmergencyTeamState();
        var settings = _state.State.UiMasterSceneSettings;
        var projection = await ResolveUiMasterSceneProjectionAsync();
        if (projection is not null)
        {
            // Settings are created only when a projection exists; otherwise missing settings map
            // to an empty default DTO and nothing is added.
            settings ??= GetOrCreateUiMasterSceneSettingsState();
            // A stored key is kept when there are no registrations, or when it matches one
            // ignoring case after trimming; otherwise null makes the resolver fall back. For
            // example, registrations [alpha, beta] with default beta and stored "gamma" resolve to
            // "beta".
            var storedSceneKey = projection.Registrations.Count == 0
                || projection.Registrations.Any(registration =>
                    string.Equals(registration.SceneKey, NormalizeSceneKey(settings.SceneKey), StringComparison.OrdinalIgnoreCase))
                ? settings.SceneKey
                : null;
            // Can throw when neither the stored key, the default nor any registration yields a
            // key.
            var projectedSceneKey = ResolveProjectedUiMasterSceneKey(storedSceneKey, projection);
            // The comparison is ordinal, so a stored " alpha" is rewritten to the trimmed "alpha"
            // even though it already matched.
            if (!string.Equals(settings.SceneKey, projectedSceneKey, StringComparison.Ordinal))
            {
                settings.SceneKey = projectedSceneKey;
                changed = true;
            }
        }

        return await PersistReadSideNormalizationAsync(changed, MapUiMasterSceneSettingsToDto(settings));
    }

    /// <summary>
    /// Saves the scene key, captain and support heroes under an optimistic version check. With a
    /// projection, the key is validated against registered scenes; without one, it is only trimmed.
    /// </summary>
    public async Task<UiMasterSceneSettingsDto> SaveUiMasterSceneSettingsAsync(
        string sceneKey,
        string captainHeroId,
        List<string> supportHeroIds,
        int? expectedVersion)
    {
        var changed = NormalizeLegacySpecialEmergencyTeamState();
        // Created before validation, but an exception thrown later leaves it unsaved, because no
        // write happens on that path.
        var settings = GetOrCreateUiMasterSceneSettingsState();
        var snapshot = await _presetTaskCatalogProvider.GetSnapshotAsync();
        var projection = snapshot.ResolveSceneProviderProjection(UiMasterSceneProvider);
        // Without a projection, a "ui-master" entry among the disabled definitions blocks the
        // save, using the snapshot's unavailable message. Otherwise the raw key is accepted.
        if (projection is null)
        {
            var disabled = snapshot.FindDisabledById("ui-master");
            if (disabled is not null)
            {
                throw new InvalidOperationException(snapshot.Lookup("ui-master").BuildUnavailableMessage());
            }
        }

        // With a projection, a blank key falls back to the default or first scene, and an
        // unregistered key throws.
        var normalizedSceneKey = projection is null
            ? NormalizeSceneKey(sceneKey)
            : ResolveProjectedUiMasterSceneKey(sceneKey, projection);
        // captainHeroId must be non-null, because Trim is called on it directly.
        var normalizedCaptainHeroId = captainHeroId.Trim();
        // Same normalization as the team ids: trim, drop blanks, and dedupe ignoring case while
        // keeping first occurrences.
        var normalizedSupportHeroIds = supportHeroIds
            .Where(x => !string.IsNullOrWhiteSpace(x))
            .Select(x => x.Trim())
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToList();

        // Unlike the roster and team saves, this check comes before the no-op test, so a stale
        // expectedVersion fails even when the submitted values are already stored.
        if (expectedVersion.HasValue && expectedVersion.Value != settings.Version)
        {
            throw new InvalidOperationException(
                $"UI Master scene settings version conflict. Expected {expectedVersion.Value}, actual {settings.Version}.");
        }

        // The scene key is compared ordinally, and the captain ignoring case. The support list is
        // compared ignoring case but in order, so [a, b] against [b, a] counts as a change.
        var sceneAlreadyUpToDate = string.Equals(settings.SceneKey, normalizedSceneKey, StringComparison.Ordinal);
        var captainAlreadyUpToDate = string.Equals(settings.CaptainHeroId, normalizedCaptainHeroId, StringComparison.OrdinalIgnoreCase);
        var supportAlreadyUpToDate = settings.SupportHeroIds.SequenceEqual(normalizedSupportHeroIds, StringComparer.OrdinalIgnoreCase);

        // Nothing to change: Version stays the same, and a write happens only for legacy cleanup.
        if (sceneAlreadyUpToDate && captainAlreadyUpToDate && supportAlreadyUpToDate)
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
        // A captain-only casing change such as "Hero" to "hero" is treated as up to date, so it
        // never reaches this increment.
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

    /// <summary>
    /// Compatibility view of the old single default hero: the first usable emergency-team member,
    /// or null.
    /// </summary>
    public async Task<HeroDungeonMemberDto?> GetSystemDefaultHeroAsync()
    {
        var changed = NormalizeLegacySpecialEmergencyTeamState();
        var dto = ResolveCompatibilityDefaultHero(_state.State.SpecialEmergencyTeam);

        return await PersistReadSideNormalizationAsync(changed, dto);
    }

    public async Task SetSystemDefaultHeroAsync(string? heroId, List<HeroDungeonMemberDto> availableHeroes)
    {
        // Resolved before any state is touched, so an unavailable id throws without changes. A
        // null or blank id yields null, which clears the team.
        var nextSystemDefaultHero = ResolveConfiguredHero(heroId, availableHeroes);
        _ = NormalizeLegacySpecialEmergencyTeamState();
        var team = GetOrCreateSpecialEmergencyTeamState();
        // Three outcomes: no hero gives an empty team; a hero already in the team, matched
        // ignoring case, keeps the team's members and order; any other hero replaces the team with
        // that hero alone. For example, team [A, B] stays [A, B] for B, becomes [C] for C, and
        // becomes [] for null.
        var nextMembers = nextSystemDefaultHero is null
            ? new List<HeroDungeonMemberDto>()
            : team.Members.Any(member => string.Equals(GetHeroKey(member), nextSystemDefaultHero.HeroId, StringComparison.OrdinalIgnoreCase))
                ? team.Members.Select(MapToDto).ToList()
                : new List<HeroDungeonMemberDto> { nextSystemDefaultHero };

        // Version is bumped and the state written even when the members come out identical.
        team.Members = nextMembers.Select(MapToState).ToList();
        team.Version++;
        team.LegacyMigrated = false;
        team.LegacySystemDefaultHeroId = null;
        await _state.WriteStateAsync();
    }

    /// <summary>
    /// Copies a hero's fresh summary onto every stored copy of it and returns a change count. The
    /// count is 1 for legacy cleanup, plus one per roster entry updated, plus one per
    /// emergency-team member updated.
    /// </summary>
    public async Task<int> RefreshHeroSummaryAsync(HeroDungeonMemberDto hero)
    {
        var updated = NormalizeLegacySpecialEmergencyTeamState() ? 1 : 0;
        foreach (var entry in _state.State.Entries.Values)
        {
            // Roster lookup matches the key ordinally and updates only the first match in each
            // entry; the team loop below matches ignoring case and updates every match.
            var member = entry.Members.FirstOrDefault(x => string.Equals(GetHeroKey(x), hero.HeroId, StringComparison.Ordinal));
            if (member is null)
            {
                continue;
            }

            // Only summary fields are copied onto roster members, so their stored HeroId and
            // HeroKey stay as they were.
            var replacement = MapToState(hero);
            if (member.Name == replacement.Name &&
                member.Icon == replacement.Icon &&
                member.Description == replacement.Description &&
                member.ExecutorType == replacement.ExecutorType &&
                member.IsEnabled == replacement.IsEnabled &&
                member.IsMissing == replacement.IsMissing &&
                member.CurrentLevel == replacement.CurrentLevel &&
                member.TotalExperience == replacement.TotalExperience &&
                member.CurrentLevelStartExperience == replacement.CurrentLevelStartExperience &&
                member.NextLevelExperience == replacement.NextLevelExperience &&
                member.ExperienceProgressPercent.Equals(replacement.ExperienceProgressPercent) &&
                member.RemainingExperienceToNextLevel == replacement.RemainingExperienceToNextLevel)
            {
                continue;
            }

            member.Name = replacement.Name;
            member.Icon = replacement.Icon;
            member.Description = replacement.Description;
            member.ExecutorType = replacement.ExecutorType;
            member.IsEnabled = replacement.IsEnabled;
            member.IsMissing = replacement.IsMissing;
            member.CurrentLevel = replacement.CurrentLevel;
            member.TotalExperience = replacement.TotalExperience;
            member.CurrentLevelStartExperience = replacement.CurrentLevelStartExperience;
            member.NextLevelExperience = replacement.NextLevelExperience;
            member.ExperienceProgressPercent = replacement.ExperienceProgressPercent;
            member.RemainingExperienceToNextLevel = replacement.RemainingExperienceToNextLevel;
            // Each roster entry that changes gets its own version bump.
            entry.Version++;
            updated++;
        }

        var emergencyTeam = _state.State.SpecialEmergencyTeam;
        if (emergencyTeam is not null)
        {
            var teamReplacement = MapToState(hero);
            var teamChanged = false;
            // CopyHeroState also copies HeroId and HeroKey, so a team member's key takes on the
            // incoming hero's exact spelling.
            foreach (var teamMember in emergencyTeam.Members.Where(member => string.Equals(GetHeroKey(member), hero.HeroId, StringComparison.OrdinalIgnoreCase)))
            {
                if (AreHeroStatesEquivalent(teamMember, teamReplacement))
                {
                    continue;
                }

                CopyHeroState(teamMember, teamReplacement);
                updated++;
                teamChanged = true;
            }

            if (teamChanged)
            {
                // Bumped once however many team members changed.
                emergencyTeam.Version++;
            }
        }

        // One write covers all entries, the team and any legacy cleanup.
        if (updated > 0)
        {
            await _state.WriteStateAsync();
        }

        return updated;
    }

    /// <summary>
    /// Removes a hero from every roster and from the emergency team, matching keys ignoring case.
    /// It returns the number of members removed, plus 1 when legacy cleanup ran; for example, a
    /// hero in two rosters and the team returns 3.
    /// </summary>
    public async Task<int> RemoveHeroAsync(string heroId)
    {
        // heroId must be non-null, because Trim is called on it directly.
        var normalizedHeroId = heroId.Trim();
        // A blank id returns 0 before legacy cleanup, so this path never writes.
        if (string.IsNullOrWhiteSpace(normalizedHeroId))
        {
            return 0;
        }

        var updated = NormalizeLegacySpecialEmergencyTeamState() ? 1 : 0;
        foreach (var entry in _state.State.Entries.Values)
        {
            var removed = entry.Members.RemoveAll(x => string.Equals(GetHeroKey(x), normalizedHeroId, StringComparison.OrdinalIgnoreCase));
            if (removed <= 0)
            {
                continue;
            }

            // Version rises by one per entry, however many copies were removed from it.
            entry.Version++;
            updated += removed;
        }

        var emergencyTeam = _state.State.SpecialEmergencyTeam;
        if (emergencyTeam is not null)
        {
            var removed = emergencyTeam.Members.RemoveAll(member => string.Equals(GetHeroKey(member), normalizedHeroId, StringComparison.OrdinalIgnoreCase));
            if (removed > 0)
            {
                emergencyTeam.Version++;
                updated += removed;
            }
        }

        if (updated > 0)
        {
            await _state.WriteStateAsync();
        }

        return updated;
    }

    /// <summary>
    /// Creates an entry for a new key, returning true, or overwrites each metadata field that
    /// differs and reports whether any did. Version is not changed here, so metadata updates never
    /// conflict with roster saves.
    /// </summary>
    private bool UpsertDefinition(HeroDungeonCatalogItemDto definition)
    {
        var normalizedScriptKey = HeroDungeonCatalog.NormalizeScriptKey(definition.ScriptKey);
        if (!_state.State.Entries.TryGetValue(normalizedScriptKey, out var entry))
        {
            // A new entry starts at version 0 with no members. Its localized dictionaries are
            // copied with a case-insensitive key comparer.
            _state.State.Entries[normalizedScriptKey] = new HeroDungeonEntryState
            {
                ScriptKey = normalizedScriptKey,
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

        // Compared through DictionariesEqual; on any difference the whole dictionary is replaced
        // by a fresh case-insensitive copy.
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

        // Compared field by field, then replaced with a clone, so the caller's object is never
        // stored.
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
    /// Builds the outward roster with copied dictionaries and a cloned prompt summary, so callers
    /// cannot change stored state through the DTO. When injection is on and the roster is empty,
    /// the usable emergency-team members are appended as defaults.
    /// </summary>
    private HeroDungeonRosterDto MapToDto(HeroDungeonEntryState entry, bool injectDefaultMember = true)
    {
        var members = entry.Members.Select(member => MapToDto(member))
            .ToList();

        if (injectDefaultMember && members.Count == 0)
        {
            members.AddRange(ResolveInjectedSpecialEmergencyTeamMembers(_state.State.SpecialEmergencyTeam));
        }

        var dto = new HeroDungeonRosterDto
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
            PromptImageSummary = ClonePromptImageSummary(entry.PromptImageSummary)
                ?? (entry.PromptStageStyleKey is null
                    ? null
                    : new PromptImageSummaryDto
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

        return dto;
    }

    /// <summary>
    /// Equal when the counts match and every left key is found in right with an ordinally equal
    /// value. The lookups use right's own key comparer.
    /// </summary>
    private static bool DictionariesEqual(
        IReadOnlyDictionary<string, string> left,
        IReadOnlyDictionary<string, string> right)
    {
        return left.Count == right.Count &&
               left.All(pair => right.TryGetValue(pair.Key, out var value) && string.Equals(value, pair.Value, StringComparison.Ordinal));
    }

    /// <summary>
    /// Null in gives null out; otherwise every field is copied into a new object.
    /// </summary>
    private static PromptImageSummaryDto? ClonePromptImageSummary(PromptImageSummaryDto? summary)
    {
        if (summary is null)
        {
            return null;
        }

        return new PromptImageSummaryDto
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
    /// Two nulls are equal and one null is not. Otherwise all twelve fields must match, with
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

        return string.Equals(left.Status, right.Status, StringComparison.Ordinal) &&
               string.Equals(left.Url, right.Url, StringComparison.Ordinal) &&
               string.Equals(left.Alt, right.Alt, StringComparison.Ordinal) &&
               string.Equals(left.Signature, right.Signature, StringComparison.Ordinal) &&
               left.UpdatedAt == right.UpdatedAt &&
               string.Equals(left.StageStyleKey, right.StageStyleKey, StringComparison.Ordinal) &&
               string.Equals(left.StageStyleLabel, right.StageStyleLabel, StringComparison.Ordinal) &&
               string.Equals(left.ArtStyle, right.ArtStyle, StringComparison.Ordinal) &&
               string.Equals(left.DisplayMode, right.DisplayMode, StringComparison.Ordinal) &&
               string.Equals(left.PromptDirection, right.PromptDirection, StringComparison.Ordinal) &&
               string.Equals(left.Source, right.Source, StringComparison.Ordinal) &&
               string.Equals(left.ErrorMessage, right.ErrorMessage, StringComparison.Ordinal);
    }

    /// <summary>
    /// Plain stored members always map with IsDefault false and no FallbackSource; HeroId comes
    /// from GetHeroKey.
    /// </summary>
    private static HeroDungeonMemberDto MapToDto(HeroDungeonMemberState member)
        => new()
        {
            HeroId = GetHeroKey(member),
            Name = member.Name,
            Icon = member.Icon,
            Description = member.Description,
            ExecutorType = member.ExecutorType,
            IsEnabled = member.IsEnabled,
            IsMissing = member.IsMissing,
            IsDefault = false,
            CurrentLevel = member.CurrentLevel,
            TotalExperience = member.TotalExperience,
            CurrentLevelStartExperience = member.CurrentLevelStartExperience,
            NextLevelExperience = member.NextLevelExperience,
            ExperienceProgressPercent = member.ExperienceProgressPercent,
            RemainingExperienceToNextLevel = member.RemainingExperienceToNextLevel,
            FallbackSource = null
        };

    /// <summary>
    /// A default member is tagged "system-default-hero"; ResolveInjectedSpecialEmergencyTeamMembers
    /// overwrites that tag afterwards.
    /// </summary>
    private static HeroDungeonMemberDto MapToDto(HeroDungeonMemberState member, bool isDefault)
        => new()
        {
            HeroId = GetHeroKey(member),
            Name = member.Name,
            Icon = member.Icon,
            Description = member.Description,
            ExecutorType = member.ExecutorType,
            IsEnabled = member.IsEnabled,
            IsMissing = member.IsMissing,
            IsDefault = isDefault,
            CurrentLevel = member.CurrentLevel,
            TotalExperience = member.TotalExperience,
            CurrentLevelStartExperience = member.CurrentLevelStartExperience,
            NextLevelExperience = member.NextLevelExperience,
            ExperienceProgressPercent = member.ExperienceProgressPercent,
            RemainingExperienceToNextLevel = member.RemainingExperienceToNextLevel,
            FallbackSource = isDefault ? "system-default-hero" : null
        };

    /// <summary>
    /// Returns an empty list when there is no team. Otherwise it returns only members with a
    /// non-blank key that are enabled and not missing, flagged as defaults.
    /// </summary>
    private static List<HeroDungeonMemberDto> ResolveInjectedSpecialEmergencyTeamMembers(
        HeroSpecialEmergencyTeamState? emergencyTeam)
    {
        if (emergencyTeam is null)
        {
            return [];
        }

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
    /// HeroId keeps a parsed GUID only when the id parses to a non-empty GUID, and Guid.Empty
    /// otherwise, while HeroKey always keeps the raw string. For example, "abc" stores Guid.Empty
    /// with key "abc", and GetHeroKey later returns "abc".
    /// </summary>
    private static HeroDungeonMemberState MapToState(HeroDungeonMemberDto member)
    {
        var hasGuidKey = Guid.TryParse(member.HeroId, out var parsedHeroId) && parsedHeroId != Guid.Empty;
        return new HeroDungeonMemberState
        {
            HeroId = hasGuidKey ? parsedHeroId : Guid.Empty,
            HeroKey = member.HeroId,
            Name = member.Name,
            Icon = member.Icon,
            Description = member.Description,
            ExecutorType = member.ExecutorType,
            IsEnabled = member.IsEnabled,
            IsMissing = member.IsMissing,
            CurrentLevel = member.CurrentLevel,
            TotalExperience = member.TotalExperience,
            CurrentLevelStartExperience = member.CurrentLevelStartExperience,
            NextLevelExperience = member.NextLevelExperience,
            ExperienceProgressPercent = member.ExperienceProgressPercent,
            RemainingExperienceToNextLevel = member.RemainingExperienceToNextLevel
        };
    }

    /// <summary>
    /// Blank ids give null; any other id must resolve, or an InvalidOperationException names it.
    /// </summary>
    private static HeroDungeonMemberDto? ResolveConfiguredHero(string? heroId, List<HeroDungeonMemberDto> availableHeroes)
    {
        if (string.IsNullOrWhiteSpace(heroId))
        {
            return null;
        }

        var resolved = TryResolveConfiguredHero(heroId, availableHeroes);
        if (resolved is null)
        {
            throw new InvalidOperationException($"Hero '{heroId}' is not available for default execution.");
        }

        return resolved;
    }

    /// <summary>
    /// Trims the id and picks the first available hero that matches ignoring case and is enabled
    /// and present. A disabled hero with the same id does not count.
    /// </summary>
    private static HeroDungeonMemberDto? TryResolveConfiguredHero(string? heroId, List<HeroDungeonMemberDto> availableHeroes)
    {
        var normalizedHeroId = heroId?.Trim();
        if (string.IsNullOrWhiteSpace(normalizedHeroId))
        {
            return null;
        }

        var resolved = availableHeroes.FirstOrDefault(hero =>
            string.Equals(hero.HeroId, normalizedHeroId, StringComparison.OrdinalIgnoreCase) &&
            hero.IsEnabled &&
            !hero.IsMissing);
        return resolved;
    }

    /// <summary>
    /// Returns null when either input is missing; otherwise the mapped member takes the given id as
    /// its HeroId.
    /// </summary>
    private static HeroDungeonMemberDto? MapConfiguredHero(string? heroId, HeroDungeonMemberState? hero)
    {
        if (string.IsNullOrWhiteSpace(heroId) || hero is null)
        {
            return null;
        }

        var dto = MapToDto(hero);
        dto.HeroId = heroId;
        return dto;
    }

    /// <summary>
    /// Copies a hero DTO with the chosen IsDefault flag; FallbackSource is not set.
    /// </summary>
    private static HeroDungeonMemberDto CloneConfiguredHero(HeroDungeonMemberDto hero, bool isDefault)
        => new()
        {
            HeroId = hero.HeroId,
            Name = hero.Name,
            Icon = hero.Icon,
            Description = hero.Description,
            ExecutorType = hero.ExecutorType,
            IsEnabled = hero.IsEnabled,
            IsMissing = hero.IsMissing,
            IsDefault = isDefault,
            CurrentLevel = hero.CurrentLevel,
            TotalExperience = hero.TotalExperience,
            CurrentLevelStartExperience = hero.CurrentLevelStartExperience,
            NextLevelExperience = hero.NextLevelExperience,
            ExperienceProgressPercent = hero.ExperienceProgressPercent,
            RemainingExperienceToNextLevel = hero.RemainingExperienceToNextLevel
        };

    /// <summary>
    /// Usable means non-null with a non-blank id, enabled and not missing.
    /// </summary>
    private static bool IsUsableConfiguredHero(HeroDungeonMemberDto? hero)
        => hero is not null && !string.IsNullOrWhiteSpace(hero.HeroId) && hero.IsEnabled && !hero.IsMissing;

    /// <summary>
    /// Same rule for stored members, with the id taken from GetHeroKey, so a member holding only a
    /// GUID still counts.
    /// </summary>
    private static bool IsUsableConfiguredHero(HeroDungeonMemberState? hero)
    {
        if (hero is null)
        {
            return false;
        }

        return !string.IsNullOrWhiteSpace(GetHeroKey(hero)) && hero.IsEnabled && !hero.IsMissing;
    }

    /// <summary>
    /// Creates the team in memory when absent; it is persisted only if the caller writes
    /// afterwards.
    /// </summary>
    private HeroSpecialEmergencyTeamState GetOrCreateSpecialEmergencyTeamState()
    {
        var state = _state.State;
        state.SpecialEmergencyTeam ??= new HeroSpecialEmergencyTeamState();
        return _state.State.SpecialEmergencyTeam!;
    }

    /// <summary>
    /// Creates the settings in memory when absent; they are persisted only if the caller writes
    /// afterwards.
    /// </summary>
    private UiMasterSceneSettingsState GetOrCreateUiMasterSceneSettingsState()
    {
        var state = _state.State;
        state.UiMasterSceneSettings ??= new UiMasterSceneSettingsState();
        return _state.State.UiMasterSceneSettings!;
    }

    /// <summary>
    /// Returns the projection the catalog snapshot gives for the UI master provider name, or null.
    /// </summary>
    private async Task<PresetTaskSceneProviderProjection?> ResolveUiMasterSceneProjectionAsync()
    {
        var snapshot = await _presetTaskCatalogProvider.GetSnapshotAsync();
        return snapshot.ResolveSceneProviderProjection(UiMasterSceneProvider);
    }

    /// <summary>
    /// Tries the requested key, then the projection's default, then the first registration, and
    /// throws when all are blank. When registrations exist, the chosen key must match one ignoring
    /// case, and that includes the default. The trimmed key is returned with its own casing; for
    /// example, requested "" with default "" and registrations [x] returns "x".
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

        if (sceneProjection.Registrations.Count > 0 &&
            sceneProjection.Registrations.All(registration => !string.Equals(registration.SceneKey, normalizedSceneKey, StringComparison.OrdinalIgnoreCase)))
        {
            throw new InvalidOperationException($"UI Master scene '{normalizedSceneKey}' is not supported by the active preset scene registry.");
        }

        return normalizedSceneKey;
    }

    /// <summary>
    /// Null or whitespace becomes an empty string; anything else is trimmed.
    /// </summary>
    private static string NormalizeSceneKey(string? sceneKey)
    {
        if (!string.IsNullOrWhiteSpace(sceneKey))
        {
            return sceneKey.Trim();
        }

        return string.Empty;
    }

    /// <summary>
    /// Lets read methods save the changes that normalization made during the read before returning
    /// the value.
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
    /// Moves a legacy default hero into the emergency team, but only when the team is missing or
    /// empty. It then clears every legacy field whether or not a move happened. It returns true
    /// whenever any legacy field was set, so only the first call after loading old data reports a
    /// change.
    /// </summary>
    private bool NormalizeLegacySpecialEmergencyTeamState()
    {
        var changed = false;
        var legacySystemDefaultHeroId = _state.State.SystemDefaultHeroId;
        var systemDefaultHero = _state.State.SystemDefaultHero;
        // A legacy id without its hero record, or a team that already has members, skips the move;
        // the legacy fields are still cleared below.
        if (!string.IsNullOrWhiteSpace(legacySystemDefaultHeroId) &&
            systemDefaultHero is not null &&
            (_state.State.SpecialEmergencyTeam is null ||
             _state.State.SpecialEmergencyTeam.Members.Count == 0))
        {
            var team = GetOrCreateSpecialEmergencyTeamState();
            // The trimmed legacy id replaces the stored hero's key. For example, " h1 " stores a
            // member keyed "h1", and the team is marked LegacyMigrated with a version of at least
            // 1.
            var legacyHero = MapConfiguredHero(legacySystemDefaultHeroId.Trim(), systemDefaultHero);
            if (legacyHero is not null)
            {
                team.Members = [MapToState(legacyHero)];
                team.LegacyMigrated = true;
                team.LegacySystemDefaultHeroId = legacyHero.HeroId;
                // Math.Max keeps an existing higher version, so optimistic checks against it stay
                // valid.
                team.Version = Math.Max(team.Version, 1);
                changed = true;
            }
        }

        if (!string.IsNullOrWhiteSpace(legacySystemDefaultHeroId))
        {
            _state.State.SystemDefaultHeroId = null;
            changed = true;
        }

        if (systemDefaultHero is not null)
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

    /// <summary>
    /// Null when there is no team or no usable member; otherwise the first usable member in team
    /// order.
    /// </summary>
    private static HeroDungeonMemberDto? ResolveCompatibilityDefaultHero(HeroSpecialEmergencyTeamState? emergencyTeam)
    {
        if (emergencyTeam is null)
        {
            return null;
        }

        var firstMember = emergencyTeam.Members.FirstOrDefault(IsUsableConfiguredHero);
        if (firstMember is not null)
        {
            return MapToDto(firstMember);
        }

        return null;
    }

    /// <summary>
    /// A missing team maps to an empty default DTO. Otherwise all members are listed, including
    /// disabled or missing ones, with IsDefault false.
    /// </summary>
    private static HeroSpecialEmergencyTeamDto MapSpecialEmergencyTeamToDto(HeroSpecialEmergencyTeamState? emergencyTeam)
    {
        if (emergencyTeam is null)
        {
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

    /// <summary>
    /// The support list is copied, so edits to the DTO do not reach stored settings.
    /// </summary>
    private static UiMasterSceneSettingsDto MapUiMasterSceneSettingsToDto(UiMasterSceneSettingsState? settings)
    {
        if (settings is null)
        {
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
    /// Copies every field, including HeroId and HeroKey, from source onto target.
    /// </summary>
    private static void CopyHeroState(HeroDungeonMemberState target, HeroDungeonMemberState source)
    {
        target.HeroId = source.HeroId;
        target.HeroKey = source.HeroKey;
        target.Name = source.Name;
        target.Icon = source.Icon;
        target.Description = source.Description;
        target.ExecutorType = source.ExecutorType;
        target.IsEnabled = source.IsEnabled;
        target.IsMissing = source.IsMissing;
        target.CurrentLevel = source.CurrentLevel;
        target.TotalExperience = source.TotalExperience;
        target.CurrentLevelStartExperience = source.CurrentLevelStartExperience;
        target.NextLevelExperience = source.NextLevelExperience;
        target.ExperienceProgressPercent = source.ExperienceProgressPercent;
        target.RemainingExperienceToNextLevel = source.RemainingExperienceToNextLevel;
    }

    /// <summary>
    /// Compares the derived key ordinally rather than the raw HeroId, plus every summary field.
    /// </summary>
    private static bool AreHeroStatesEquivalent(HeroDungeonMemberState? left, HeroDungeonMemberState? right)
    {
        if (left is null && right is null)
        {
            return true;
        }

        if (left is null || right is null)
        {
            return false;
        }

        return string.Equals(GetHeroKey(left), GetHeroKey(right), StringComparison.Ordinal) &&
               string.Equals(left.Name, right.Name, StringComparison.Ordinal) &&
               string.Equals(left.Icon, right.Icon, StringComparison.Ordinal) &&
               string.Equals(left.Description, right.Description, StringComparison.Ordinal) &&
               left.ExecutorType == right.ExecutorType &&
               left.IsEnabled == right.IsEnabled &&
               left.IsMissing == right.IsMissing &&
               left.CurrentLevel == right.CurrentLevel &&
               left.TotalExperience == right.TotalExperience &&
               left.CurrentLevelStartExperience == right.CurrentLevelStartExperience &&
               left.NextLevelExperience == right.NextLevelExperience &&
               left.ExperienceProgressPercent.Equals(right.ExperienceProgressPercent) &&
               left.RemainingExperienceToNextLevel == right.RemainingExperienceToNextLevel;
    }

    /// <summary>
    /// Trims the requested ids and drops blank ones, then requires the same count and, position by
    /// position, keys equal ignoring case. For example, stored [A, B] matches ["a ", "B"] but not
    /// ["b", "a"].
    /// </summary>
    private static bool HasSameHeroOrder(
        IReadOnlyList<HeroDungeonMemberState> currentMembers,
        IEnumerable<string?> requestedHeroIds)
    {
        var normalizedRequestedIds = requestedHeroIds
            .Where(heroId => !string.IsNullOrWhiteSpace(heroId))
            .Select(heroId => heroId!.Trim())
            .ToList();

        if (currentMembers.Count != normalizedRequestedIds.Count)
        {
            return false;
        }

        for (var index = 0; index < currentMembers.Count; index++)
        {
            if (!string.Equals(GetHeroKey(currentMembers[index]), normalizedRequestedIds[index], StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// With no hero, builds a disabled, missing placeholder named after heroId. Otherwise it flags
    /// the given hero disabled and missing in place. In both cases the key becomes heroId.
    /// </summary>
    private static HeroDungeonMemberState MarkHeroMissing(HeroDungeonMemberState? hero, string heroId)
    {
        if (hero is null)
        {
            return new HeroDungeonMemberState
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
    /// Uses HeroKey when it is non-blank, then the string form of a non-empty HeroId, and otherwise
    /// an empty string.
    /// </summary>
    private static string GetHeroKey(HeroDungeonMemberState member)
    {
        if (!string.IsNullOrWhiteSpace(member.HeroKey))
        {
            return member.HeroKey;
        }

        if (member.HeroId != Guid.Empty)
        {
            return member.HeroId.ToString();
        }

        return string.Empty;
    }

    /// <summary>
    /// Fallback provider whose snapshot is built from empty definition lists and whose effective
    /// groups are empty.
    /// </summary>
    private sealed class EmptyPresetTaskCatalogProvider : IPresetTaskCatalogProvider
    {
        /// <summary>
        /// One shared instance serves every grain that has no provider.
        /// </summary>
        public static EmptyPresetTaskCatalogProvider Instance { get; } = new();

        public Task<PresetTaskCatalogSnapshot> GetSnapshotAsync(CancellationToken cancellationToken = default)
            => Task.FromResult(new PresetTaskCatalogSnapshot(string.Empty, string.Empty, Array.Empty<PresetTaskDefinition>(), Array.Empty<PresetTaskDisabledDefinition>(), null));

        public IReadOnlyList<PresetTaskEffectiveGroup> GetEffectiveGroups() => Array.Empty<PresetTaskEffectiveGroup>();
    }
}
