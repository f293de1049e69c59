using System.Globalization;
using System.Text.Json;
using Microsoft.Extensions.Logging;
using CalsaBex.Application.Contracts;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.ClaudeHelper.AI.BuiltInSkills;
using CalsaBex.DomainServices;
using CalsaBex.Models;
using Volo.Abp.Application.Services;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.DependencyInjection;
using Volo.Abp;

namespace CalsaBex.Application;

public partial class HeroAppService : ApplicationService, IHeroAppService
{
    /// <summary>
    /// Validates the size of a rotation request before doing any identifier parsing or persistence work.
    /// </summary>
    private static void ValidateRotationAssignmentCount(IReadOnlyCollection<HeroAvatarAssignmentDto> assignments)
    {
        // A null collection counts as empty and is rejected the same way.
        var count = assignments?.Count ?? 0;
        if (count == 0)
        {
            throw new UserFriendlyException("At least one hero assignment is required.");
        }

        if (count > MaxAvatarRotationAssignments)
        {
            throw new UserFriendlyException(
                $"No more than {MaxAvatarRotationAssignments} hero assignments are allowed; the request has {count}.");
        }
    }

    /// <summary>
    /// Resolves the selected avatar group keys against the published style packs. Only selectable
    /// packs may seed a rotation, so broken or disabled groups can never reach the engine.
    /// </summary>
    private static HashSet<string> ResolveSelectableRotationGroups(
        HeroAvatarCatalogSnapshot snapshot,
        IEnumerable<string> groupKeys)
    {
        var selected = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var key in groupKeys)
        {
            // Keys are matched as given and are not trimmed. Duplicate keys collapse in the
            // ignore-case set.
            if (!snapshot.StylePacksByKey.TryGetValue(key, out var pack) || !pack.IsSelectable)
            {
                throw new UserFriendlyException($"Avatar group '{key}' is unknown or unavailable.");
            }

            selected.Add(key);
        }

        return selected;
    }

    /// <summary>
    /// Binds every assignment to a real, server-owned hero while validating that each avatar is
    /// selectable and belongs to one of the selected groups. Nothing is persisted here so the whole
    /// assignment set can be rejected before the first write.
    /// </summary>
    private async Task<List<PlannedAvatarRotation>> PlanAvatarRotationAsync(
        HeroAvatarCatalogSnapshot snapshot,
        HashSet<string> selectedGroups,
        IReadOnlyCollection<HeroAvatarAssignmentDto> assignments)
    {
        // Duplicate hero ids are rejected before any repository lookup, so a duplicate costs no
        // database reads.
        var duplicate = assignments
            .GroupBy(assignment => assignment.HeroId)
            .FirstOrDefault(group => group.Count() > 1);
        if (duplicate is not null)
        {
            throw new UserFriendlyException($"Hero '{duplicate.Key:D}' is assigned more than once.");
        }

        var planned = new List<PlannedAvatarRotation>(assignments.Count);
        foreach (var assignment in assignments)
        {
            var avatarId = assignment.AvatarId?.Trim() ?? string.Empty;
            if (avatarId.Length == 0)
            {
                throw new UserFriendlyException($"Hero '{assignment.HeroId:D}' needs an avatar id.");
            }

            if (!snapshot.EntriesById.TryGetValue(avatarId, out var entry))
            {
                throw new UserFriendlyException($"Avatar '{avatarId}' was not found in the avatar catalog.");
            }

            if (!entry.IsSelectable)
            {
                throw new UserFriendlyException($"Avatar '{avatarId}' is not selectable.");
            }

            // Assumes entry.StyleKey matches a selected group case-insensitively, because the set
            // uses OrdinalIgnoreCase.
            if (!selectedGroups.Contains(entry.StyleKey))
            {
                throw new UserFriendlyException(
                    $"Avatar '{avatarId}' does not belong to the selected avatar groups.");
            }

            var hero = await _heroRepository.FindAsync(HeroId.From(assignment.HeroId));
            if (hero is null)
            {
                throw new UserFriendlyException($"Hero '{assignment.HeroId:D}' was not found.");
            }

            if (hero.IsReadOnly || hero.IsBuiltIn)
            {
                throw new UserFriendlyException(
                    $"Hero '{assignment.HeroId:D}' is read-only and cannot change its avatar.");
            }

            var configuration = DeserializeConfiguration(hero.ConfigurationJson);
            // Heroes set to use a custom avatar keep it. A catalog avatar would be overwritten by
            // the custom-avatar settings.
            if (ReadUseCustomAvatarFromConfiguration(configuration))
            {
                throw new UserFriendlyException(
                    $"Hero '{assignment.HeroId:D}' uses a custom avatar and cannot take a catalog avatar.");
            }

            planned.Add(new PlannedAvatarRotation(hero, avatarId));
        }

        return planned;
    }

    /// <summary>
    /// Writes the new catalog avatar both onto the hero row and into its configuration.
    /// </summary>
    private async Task WriteHeroAvatarAsync(Hero hero, string avatarId)
    {
        var configuration = DeserializeConfiguration(hero.ConfigurationJson);
        // A missing Cli section is created, so configurations saved without one still receive the
        // icon.
        configuration.Cli ??= new HeroEquipmentDto();
        configuration.Cli.Icon = avatarId;

        // The icon is written both on the row and in the configuration's Cli.Icon, so the two stay
        // in step.
        hero.UpdatePresentation(avatarId, hero.Description, hero.Model);
        hero.UpdateConfiguration(SerializeConfiguration(configuration));

        await _heroRepository.UpdateAsync(hero, autoSave: true);
    }

    /// <summary>
    /// Best-effort rollback after a rotation fails partway through. Each touched hero gets its prior
    /// icon and configuration back, newest first. A restore failure is logged but never masks the
    /// original exception the caller is about to rethrow.
    /// </summary>
    private async Task RestoreAvatarRotationAsync(IReadOnlyList<WrittenAvatarRotation> touched)
    {
        // Restores run in reverse write order, so if a hero appears more than once its earliest
        // saved state is applied last.
        for (var index = touched.Count - 1; index >= 0; index--)
        {
            var entry = touched[index];
            try
            {
                entry.Hero.UpdatePresentation(entry.PreviousIcon, entry.Hero.Description, entry.Hero.Model);
                entry.Hero.UpdateConfiguration(entry.PreviousConfigurationJson);
                await _heroRepository.UpdateAsync(entry.Hero, autoSave: true);
            }
            catch (Exception restoreException)
            {
                Logger.LogError(restoreException,
                    "Failed to restore hero {HeroId} after a failed avatar rotation",
                    entry.Hero.Id.Value);
            }
        }
    }

    public async Task<List<HeroDto>> GetListAsync()
    {
        var heroes = await _heroRepository.GetListAsync();
        var settings = await BuildHeroSystemSettingsAsync();
        // Only heroes that are both built-in and read-only are hidden. A built-in but editable
        // hero still appears in the list.
        return heroes
            .Where(hero => !hero.IsBuiltIn || !hero.IsReadOnly)
            .Select(hero => MapToDto(hero, settings))
            .ToList();
    }

    public async Task<HeroDto> GetAsync(Guid id)
    {
        var hero = await _heroRepository.GetAsync(HeroId.From(id));
        var settings = await BuildHeroSystemSettingsAsync();
        return MapToDto(hero, settings);
    }

    public async Task<HeroDto> CreateAsync(CreateHeroDto input)
    {
        ValidateJunieCredentialOverrides(input.ExecutorType, input.Configuration);
        var normalizedRequestedModelEquipmentId = NormalizeRequestedModelId(input.ModelEquipmentId, input.ExecutorType);
        // A name match with a non-built-in hero is treated as a possible replay of the same
        // request. An identical request returns the existing hero and no new row is inserted.
        var existingHero = await _heroRepository.GetByNameAsync(NormalizeName(input.Name));

        if (existingHero is not null && !existingHero.IsBuiltIn)
        {
            if (!CanReplayCreateRequest(existingHero, input, normalizedRequestedModelEquipmentId))
            {
                throw new UserFriendlyException("A hero with this name already exists.");
            }

            var replaySettings = await BuildHeroSystemSettingsAsync();
            return MapToDto(existingHero, replaySettings);
        }

        var configuration = PrepareConfiguration(input.Configuration, input.ExecutorType, input.Icon, input.AgentCliFamily, input.ModelFamily, input.AgentCliModelSummary);

        var settings = await BuildHeroSystemSettingsAsync();
        var agentCli = GetRequiredAgentCli(settings, input.CliEquipmentId);
        // Model resolution can change the settings, so the returned settings replace the earlier
        // ones for validation and mapping.
        var (resolvedSettings, model) = await ResolveEquippedModelAsync(settings, agentCli, input.ExecutorType, input.ModelEquipmentId, input.Model, configuration, CancellationToken.None);
        settings = resolvedSettings;
        var normalizedModelEquipmentId = model.Id;
        ValidateModelConsistency(input.ExecutorType, input.Model, configuration, model, input.Configuration?.AdditionalSettings);
        AlignConfigurationToAgentCliContract(input.ExecutorType, configuration, agentCli, model);

        // The id is created before the avatar and persona are resolved, because both store files
        // under this hero's id.
        var heroId = HeroId.New();
        var resolvedCustomAvatar = await ResolveCustomAvatarForCreateAsync(heroId, input);
        ApplyHeroCustomAvatarSettings(configuration, resolvedCustomAvatar, input.UseCustomAvatar);

        await ValidateAsync(input.Name, input.ExecutorType, input.CliEquipmentId, normalizedModelEquipmentId, input.StyleEquipmentId, configuration, settings);

        var requestedSoulBinding = await ResolveRequestedSoulBindingAsync(input.SoulCatalogId, input.Soul);
        var persistedPersona = PersistPersonaSnapshots(heroId, configuration, requestedSoulBinding.Soul);

        var hero = new Hero(
            heroId,
            input.Name,
            input.ExecutorType,
            input.IsEnabled,
            input.CliEquipmentId,
            normalizedModelEquipmentId,
            input.StyleEquipmentId,
            SerializeConfiguration(persistedPersona.Configuration),
            input.Icon,
            input.Description,
            persistedPersona.Soul,
            requestedSoulBinding.SoulCatalogId,
            requestedSoulBinding.SoulDisplayName,
            requestedSoulBinding.SoulStyleType,
            requestedSoulBinding.SoulSummary,
            ResolveHeroModel(configuration, input.Model, input.ExecutorType, normalizedModelEquipmentId),
            false,
            false,
            input.SortOrder,
            soulPath: persistedPersona.SoulPath);

        await _heroRepository.InsertAsync(hero, autoSave: true);
        // Cached built-in skill settings for this hero are cleared after the save, so later reads
        // see the stored configuration.
        _heroBuiltInSkillSettings.Invalidate(hero.Id.ToString());
        await SyncHeroScenarioSummaryAsync(hero);
        return MapToDto(hero, settings);
    }

    public async Task<List<HeroDto>> BatchCreateAsync(BatchCreateHeroDto input)
    {
        ArgumentNullException.ThrowIfNull(input);

        // The upper bound also limits how many repository inserts one request can trigger.
        if (input.Count < 1
            || input.Count > 10)
        {
            throw new UserFriendlyException(
                "Hero batch count must stay between 1 and 10.");
        }

        var settings = await BuildHeroSystemSettingsAsync();
        var primary = settings.AgentClis.FirstOrDefault(item =>
            string.Equals(item.Id, input.AgentCliId?.Trim(), StringComparison.OrdinalIgnoreCase))
            ?? throw new UserFriendlyException($"Unknown AgentCLI id '{input.AgentCliId}'.");

        var normalizedRequestedModelId = NormalizeRequestedModelId(input.ModelId, primary.ProviderType);
        // The model must belong to the chosen AgentCLI, because FindModel is scoped by primary.Id.
        var secondary = FindModel(settings, normalizedRequestedModelId, primary.Id)
            ?? throw new UserFriendlyException($"Unknown model id '{input.ModelId}'.");

        var existingHeroes = await _heroRepository.GetListAsync();
        // Names are compared after NormalizeName with ordinal comparison, so uniqueness follows
        // whatever NormalizeName folds.
        var existingNames = existingHeroes
            .Select(hero => NormalizeName(hero.Name))
            .ToHashSet(StringComparer.Ordinal);
        // New heroes sort after every existing hero. Built-in and read-only heroes are included in
        // this max even though GetListAsync hides some of them.
        var nextSortOrder = existingHeroes.Count == 0
            ? 0
            : existingHeroes.Max(hero => hero.SortOrder) + 1;

        var resolvedSharedCustomAvatar = await ResolveBatchSharedCustomAvatarAsync(input);
        var avatarIds = await ResolveBatchAvatarIdsAsync(input, input.Count);
        var heroNames = ResolveBatchHeroNames(
            input.Count,
            existingNames,
            input.HeroNames,
            input.NameSeed,
            CultureInfo.CurrentUICulture);
        var createdHeroes = new List<Hero>(input.Count);
        // Heroes whose scenario summary has been synced. Tracked so a failure in a later hero's
        // sync can retract those already synced.
        var syncedHeroIds = new List<HeroId>(input.Count);

        try
        {
            for (var index = 0; index < input.Count; index++)
            {
                var heroName = heroNames[index];
                var configuration = PrepareConfiguration(
                    BuildBatchConfiguration(primary, secondary),
                    primary.ProviderType,
                    avatarIds[index],
                    primary.Family,
                    secondary.Family,
                    agentCliModelSummary: null);

                // Reuse the shared custom avatar, if one was resolved, for every hero in the batch.
                ApplyHeroCustomAvatarSettings(configuration, resolvedSharedCustomAvatar, resolvedSharedCustomAvatar is not null);

                await ValidateAsync(
                    heroName,
                    primary.ProviderType,
                    primary.Id,
                    secondary.Id,
                    null,
                    configuration,
                    settings);

                var hero = new Hero(
                    HeroId.New(),
                    heroName,
                    primary.ProviderType,
                    true,
                    primary.Id,
                    secondary.Id,
                    null,
                    SerializeConfiguration(configuration),
                    avatarIds[index],
                    configuration.AgentCliModelSummary,
                    null,
                    null,
                    null,
                    null,
                    null,
                    ResolveHeroModel(configuration, secondary.Name, primary.ProviderType, secondary.Id),
                    false,
                    false,
                    nextSortOrder + index);

                // Inserts are not saved one by one, so a validation failure in a later hero stops
                // the batch before its scenario summaries are synced.
                await _heroRepository.InsertAsync(hero, autoSave: false);
                createdHeroes.Add(hero);
            }

            // Scenario sync runs only after every hero in the batch has been built and queued, so
            // each synced hero is recorded in syncedHeroIds for compensation.
            foreach (var hero in createdHeroes)
            {
                await SyncHeroScenarioSummaryAsync(hero);
                syncedHeroIds.Add(hero.Id);
            }
        }
        catch
        {
            // Retract the scenario summaries already synced, then rethrow the original failure.
            // Compensation must not mask that failure, so each step swallows its own errors.
            foreach (var heroId in syncedHeroIds)
            {
                try
                {
                    await RemoveHeroFromScenariosAsync(heroId);
                }
                catch
                {
                    // Compensation is best-effort; the original sync failure is what the caller needs to see.
                }
            }

            // A bare throw keeps the original exception and its stack trace.
            throw;
        }

        return createdHeroes.Select(hero => MapToDto(hero, settings)).ToList();
    }

    public async Task<HeroDto> UpdateAsync(Guid id, UpdateHeroDto input)
    {
        ValidateJunieCredentialOverrides(input.ExecutorType, input.Configuration);
        var hero = await _heroRepository.GetAsync(HeroId.From(id));
        // Fails before any preparation or file work if the hero cannot be edited.
        hero.EnsureEditable();

        var normalizedModelEquipmentId = NormalizeRequestedModelId(input.ModelEquipmentId, input.ExecutorType);
        var persistedConfiguration = DeserializeConfiguration(hero.ConfigurationJson);
        var configuration = PrepareConfiguration(input.Configuration, input.ExecutorType, input.Icon, input.AgentCliFamily, input.ModelFamily, input.AgentCliModelSummary, persistedConfiguration.AdditionalSettings);
        // A request that leaves out BuiltInSkills keeps the saved toggles instead of clearing
        // them.
        configuration.BuiltInSkills ??= persistedConfiguration.BuiltInSkills;
        var settings = await BuildHeroSystemSettingsAsync();
        var agentCli = GetRequiredAgentCli(settings, input.CliEquipmentId);
        var model = GetRequiredModel(settings, normalizedModelEquipmentId, agentCli.Id);
        ValidateModelConsistency(input.ExecutorType, input.Model, configuration, model, input.Configuration?.AdditionalSettings, persistedConfiguration.AdditionalSettings);
        AlignConfigurationToAgentCliContract(input.ExecutorType, configuration, agentCli, model);

        var resolvedCustomAvatar = await ResolveCustomAvatarForUpdateAsync(hero, input, persistedConfiguration);
        ApplyHeroCustomAvatarSettings(configuration, resolvedCustomAvatar, input.UseCustomAvatar);

        await ValidateAsync(input.Name, input.ExecutorType, input.CliEquipmentId, normalizedModelEquipmentId, input.StyleEquipmentId, configuration, settings, hero.Id);

        var requestedSoulBinding = await ResolveRequestedSoulBindingAsync(input.SoulCatalogId, input.Soul, hero);
        var persistedPersona = PersistPersonaSnapshots(hero.Id, configuration, requestedSoulBinding.Soul);

        hero.UpdateName(input.Name);
        hero.UpdateExecutorType(input.ExecutorType);
        hero.UpdatePresentation(
            input.Icon,
            input.Description,
            ResolveHeroModel(configuration, input.Model, input.ExecutorType, normalizedModelEquipmentId));
        hero.UpdateSoulBinding(
            requestedSoulBinding.SoulCatalogId,
            requestedSoulBinding.SoulDisplayName,
            requestedSoulBinding.SoulStyleType,
            requestedSoulBinding.SoulSummary,
            persistedPersona.Soul,
            persistedPersona.SoulPath);
        hero.SetEnabled(input.IsEnabled);
        hero.UpdateEquipment(input.CliEquipmentId, normalizedModelEquipmentId, input.StyleEquipmentId);
        hero.UpdateConfiguration(SerializeConfiguration(persistedPersona.Configuration));
        hero.SetSortOrder(input.SortOrder);

        await _heroRepository.UpdateAsync(hero, autoSave: true);
        _heroBuiltInSkillSettings.Invalidate(hero.Id.ToString());
        // Old persona files are removed only after the database save, so a failed save does not
        // leave the stored paths pointing at deleted files.
        CleanupObsoletePersonaFiles(hero.Id, persistedPersona.ActiveFilePaths);
        await SyncHeroScenarioSummaryAsync(hero);
        return MapToDto(hero, settings);
    }

    /// <summary>
    /// Validates a built-in skill settings payload before it is serialized and merged into hero
    /// configuration JSON. Slug keys are trimmed; <c>enabled</c> and <c>disabled</c> are stored in ASCII
    /// lowercase, and no other value or empty key is accepted so every saved hero uses the same
    /// canonical shape without rejecting common letter-case guesses.
    /// </summary>
    private static Dictionary<string, string>? NormalizeBuiltInSkills(IReadOnlyDictionary<string, string>? states)
    {
        // Null means "no change" and is kept distinct from an empty dictionary, which is returned
        // as empty.
        if (states is null)
        {
            return null;
        }

        var normalized = new Dictionary<string, string>(StringComparer.Ordinal);
        foreach (var (rawKey, rawState) in states)
        {
            var key = rawKey?.Trim();
            if (string.IsNullOrEmpty(key))
            {
                throw new UserFriendlyException("Built-in skill slug is required.");
            }

            // Lowercasing uses the invariant culture, so "ENABLED" is accepted in every locale. A
            // null state fails the check below.
            var state = rawState?.Trim().ToLowerInvariant();
            if (state != BuiltInSkillEnabledState && state != BuiltInSkillDisabledState)
            {
                throw new UserFriendlyException(
                    $"Built-in skill '{key}' must be set to enabled or disabled.");
            }

            // Keys that become equal after trimming collapse, and the last one wins. For example,
            // " a" and "a" produce a single entry.
            normalized[key] = state;
        }

        return normalized;
    }

    /// <summary>
    /// Resolves every batch hero name up front so the server can return the same deterministic
    /// roster on a retry. Callers may supply one stable name per hero to replay a prior batch;
    /// otherwise fall back to name-seed shuffling over the existing dictionary.
    /// </summary>
    private static List<string> ResolveBatchHeroNames(
        int count,
        ISet<string> existingNames,
        IReadOnlyList<string>? explicitHeroNames = null,
        int? nameSeed = null,
        CultureInfo? culture = null)
    {
        // An empty explicit list counts as none and falls through to generated names.
        if (explicitHeroNames is { Count: > 0 })
        {
            return ResolveExplicitBatchHeroNames(count, existingNames, explicitHeroNames);
        }

        // A Chinese UI locale appends numbers without a separator; other locales use one regular
        // space so names stay readable.
        var chinese = BatchCreateHeroNamePool.IsChineseCulture(culture);

        // Without an explicit roster the server owns the randomness for its UI locale, so replaying
        // the same request can still return one deterministic set even though clients did not
        // pre-resolve names. Zero means the unseeded path.
        string[] pool = [.. BatchCreateHeroNamePool.GetPool(culture)];
        // The pool is copied into a new array first, so shuffling never reorders the shared pool
        // that GetPool returns.
        Shuffle(pool, CreateBatchNameRandomizer(nameSeed));

        var names = new List<string>(count);

        foreach (var candidate in pool)
        {
            // The count is checked only after a successful reservation, so rejected candidates
            // never end the loop early.
            if (TryReserveBatchHeroName(candidate, existingNames, names) && names.Count == count)
            {
                return names;
            }
        }

        // The baseline dictionary is exhausted (or the batch is larger than it), so start
        // numbering with "2": the dictionary entry keeps the un-suffixed name and suffixes only
        // appear once a name would otherwise repeat.
        for (var number = 2; names.Count < count; number++)
        {
            foreach (var baseName in pool)
            {
                // The suffix rule depends on the UI locale, so the same seed can give different
                // names for a Chinese and a non-Chinese culture.
                var candidate = chinese ? $"{baseName}{number}" : $"{baseName} {number}";
                if (TryReserveBatchHeroName(candidate, existingNames, names) && names.Count == count)
                {
                    return names;
                }
            }
        }

        return names;
    }

    /// <summary>
    /// Validates caller-supplied batch names and reserves each against both persisted heroes and
    /// earlier names in the same batch. Rejection is user-friendly because a replayed roster must
    /// match the count the client asked for.
    /// </summary>
    private static List<string> ResolveExplicitBatchHeroNames(
        int count,
        ISet<string> existingNames,
        IReadOnlyList<string> explicitHeroNames)
    {
        // A roster of a different length is rejected rather than trimmed or padded.
        if (explicitHeroNames.Count != count)
        {
            throw new UserFriendlyException("Batch hero names count must match the requested batch size.");
        }

        var names = new List<string>(count);
        foreach (var rawName in explicitHeroNames)
        {
            var candidate = rawName?.Trim();
            if (string.IsNullOrWhiteSpace(candidate))
            {
                throw new UserFriendlyException("Hero name is required.");
            }

            if (!TryReserveBatchHeroName(candidate, existingNames, names))
            {
                throw new UserFriendlyException(
                    "Batch hero names must be unique and cannot reuse existing hero names.");
            }
        }

        return names;
    }

    /// <summary>
    /// Inserts a normalized candidate into the shared dedupe set and the resolved-name list.
    /// Returns false when the candidate normalizes to a name already taken by the database or an
    /// earlier hero in the same batch.
    /// </summary>
    private static bool TryReserveBatchHeroName(string candidate, ISet<string> existingNames, List<string> names)
    {
        // existingNames is changed in place, so a reserved name stays taken for the rest of this
        // batch. An explicit roster that throws partway leaves earlier names in the set, but the
        // set is local to one BatchCreateAsync call.
        if (!existingNames.Add(NormalizeName(candidate)))
        {
            return false;
        }

        names.Add(candidate);
        return true;
    }

    /// <summary>
    /// Creates a generator from the explicit seed, or from a random seed for unseeded batches.
    /// </summary>
    private static BatchNameRandomizer CreateBatchNameRandomizer(int? nameSeed)
    {
        // A null or zero seed takes a random seed from 1 to int.MaxValue - 1, so only a non-zero
        // seed repeats. Negative seeds are reinterpreted as uint without an overflow check, so -1
        // becomes 4294967295.
        return new BatchNameRandomizer(unchecked((uint)(nameSeed is not (null or 0) ? nameSeed.Value : Random.Shared.Next(1, int.MaxValue))));
    }

    /// <summary>
    /// Fisher-Yates shuffle driven by the supplied randomizer.
    /// </summary>
    private static void Shuffle<T>(T[] values, BatchNameRandomizer randomizer)
    {
        // Walks from the last slot down, swapping each with a slot in 0..index inclusive; index +
        // 1 is the exclusive bound. With the same seed the same pool order comes out, which is
        // what lets a replayed request reproduce its roster.
        for (var index = values.Length - 1; index > 0; index--)
        {
            var swapWith = randomizer.Next(index + 1);
            (values[index], values[swapWith]) = (values[swapWith], values[index]);
        }
    }
}
