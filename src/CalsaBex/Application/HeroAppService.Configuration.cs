/*
 * Turns stored hero configuration into the configuration and fields returned to callers, and
 * provides helpers for cloning, batch creation and trait snapshots. MapToDto deserializes the
 * JSON, reconciles the stored model id with the configured agent CLIs and models, and runs
 * PrepareConfiguration to normalize the copy through several provider-specific passes. It then
 * runs AlignConfigurationToAgentCliContract to overwrite equipment data from the matched settings,
 * and finally derives families, summary and model name. Batch creation builds configurations from
 * setting defaults and picks avatar ids from a catalog snapshot, repeating ids when the source is
 * shorter than the requested count.
 */
using System.Text.Json;
using Volo.Abp.Application.Services;
using Volo.Abp.Mapperly;
using CalsaBex.Application.Contracts;
using CalsaBex.Application.Contracts.Configuration;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.Application.Services;
using CalsaBex.DomainServices;
using CalsaBex.Models;
using Orleans;
using CalsaBex.Orleans;
using Volo.Abp;

namespace CalsaBex.Application;

public partial class HeroAppService
{
    /// <summary>
    /// Overwrites the CLI and model equipment with the matched settings, keeping only the existing
    /// CLI icon and the hero's own parameter values. Parameters are merged as model defaults first,
    /// then the configuration's normalized values on top. For example, defaults {model: a, temp: 1}
    /// with configured {temp: 0.5} give {model: a, temp: 0.5}. The "model" key is removed before
    /// the resolved model is applied, so any nonblank value from ResolveModel is still written
    /// afterwards.
    /// </summary>
    private static void AlignConfigurationToAgentCliContract(
        AIProviderType executorType,
        HeroConfigurationDto configuration,
        HeroAgentCliSettingDto agentCli,
        HeroModelSettingDto model)
    {
        configuration.Cli.EquipmentId = agentCli.Id;
        configuration.Cli.Name = agentCli.Name;
        // The CLI summary is always cleared, while the model summary is copied from the settings
        // below.
        configuration.Cli.Summary = null;
        configuration.Cli.Family = NormalizeFamily(agentCli.Family);
        configuration.Cli.Icon ??= agentCli.Icon;

        configuration.Model.EquipmentId = model.Id;
        configuration.Model.Name = model.Name;
        configuration.Model.Summary = model.Summary;
        configuration.Model.Family = NormalizeFamily(model.Family);
        configuration.Model.ParentAgentCliId = model.AgentCliId;
        configuration.Model.Source = model.Source;
        configuration.Model.SourceTemplateId = model.SourceTemplateId;
        configuration.Model.IsReadOnly = model.IsReadOnly;
        // Constraints are copied into new DTOs so the configuration does not hold the settings'
        // constraint objects.
        configuration.Model.FieldConstraints = model.FieldConstraints.Select(item => new HeroModelFieldConstraintDto
        {
            Key = item.Key,
            IsRequired = item.IsRequired,
            IsReadOnly = item.IsReadOnly,
            Description = item.Description
        }).ToList();

        // Ordinal comparison makes keys case-sensitive, so "Model" and "model" stay separate
        // entries.
        var mergedParameters = new Dictionary<string, string>(model.DefaultParameters, StringComparer.Ordinal);
        foreach (var pair in NormalizeParameters(configuration.Model.Parameters))
        {
            mergedParameters[pair.Key] = pair.Value;
        }

        if (!SupportsManagedRuntimeModel(executorType))
        {
            // Some providers intentionally avoid model injection.
            mergedParameters.Remove("model");
        }

        var resolvedModel = ResolveModel(executorType, model);
        if (!string.IsNullOrWhiteSpace(resolvedModel))
        {
            var configuredModel = mergedParameters.TryGetValue("model", out var currentModel)
                ? currentModel
                : null;
            // A configured value wins over the resolved one only in the compatible Opus 4 case; in
            // every other case the resolved model replaces it.
            if (!ShouldPreserveCompatibleSecondaryModelValue(model.Id, configuredModel, resolvedModel))
            {
                mergedParameters["model"] = resolvedModel;
            }
        }

        // Normalized again because the merge may have reintroduced default keys that the earlier
        // normalization had not seen.
        configuration.Model.Parameters = NormalizeParameters(mergedParameters);
        // Runs after the parameters are final, since the tier policy reads and adjusts the merged
        // configuration.
        ApplyCopilotFusionTierPolicy(executorType, configuration);
        configuration.AgentCliFamily = NormalizeFamily(agentCli.Family);
        configuration.ModelFamily = NormalizeFamily(model.Family);
        // ??= keeps a summary already present and builds one only when it is missing.
        configuration.AgentCliModelSummary ??= BuildAgentCliModelSummary(configuration);
        // The current additional settings serve as both the persisted and the incoming source,
        // because no separate persisted copy exists at this point.
        configuration.AdditionalSettings = BuildAdditionalSettings(
            executorType,
            configuration.AdditionalSettings,
            configuration.AdditionalSettings,
            configuration);
    }

    /// <summary>
    /// Returns true only when the model id is ClaudeOpus4ModelId (case-insensitive) and both the
    /// normalized configured value and the expected value are Opus 4 values. A configured value
    /// that normalizes to blank always returns false, so the resolved model is written.
    /// </summary>
    private static bool ShouldPreserveCompatibleSecondaryModelValue(
        string? modelId,
        string? configuredModel,
        string? expectedModel)
    {
        var normalizedConfigured = NormalizeCanonicalSecondaryModelValue(configuredModel);
        if (string.IsNullOrWhiteSpace(normalizedConfigured))
        {
            return false;
        }

        return string.Equals(modelId, ClaudeOpus4ModelId, StringComparison.OrdinalIgnoreCase)
            && IsClaudeOpus4ModelValue(normalizedConfigured)
            && IsClaudeOpus4ModelValue(expectedModel);
    }

    /// <summary>
    /// Works on a copy from CloneConfiguration and returns it, so the caller's dictionaries are not
    /// changed. Each family comes first from the configuration, then from the argument, then from
    /// the equipment family. That top-level family then fills an equipment family left blank. The
    /// parameter passes run in a fixed order: normalize, migrate reasoning back to agent settings,
    /// drop unsupported CLI keys, hydrate from provider overrides, and apply the Copilot tier
    /// policy. Additional settings are built last, so they see the final parameters.
    /// </summary>
    private HeroConfigurationDto PrepareConfiguration(
        HeroConfigurationDto configuration,
        AIProviderType executorType,
        string? heroIcon,
        string? agentCliFamily,
        string? modelFamily,
        string? agentCliModelSummary,
        IReadOnlyDictionary<string, string>? persistedAdditionalSettings = null)
    {
        var prepared = CloneConfiguration(configuration);
        prepared.Cli ??= new HeroEquipmentDto();
        prepared.Cli.Summary = null;
        prepared.Model ??= new HeroEquipmentDto();
        prepared.BuiltInSkills = NormalizeBuiltInSkills(prepared.BuiltInSkills);
        NormalizeTraitBindingsForPersistence(prepared);
        // With no value anywhere, the family is NormalizeFamily(null); the blank checks below then
        // leave the equipment family as it was.
        prepared.AgentCliFamily = NormalizeFamily(prepared.AgentCliFamily ?? agentCliFamily ?? prepared.Cli.Family);
        prepared.ModelFamily = NormalizeFamily(prepared.ModelFamily ?? modelFamily ?? prepared.Model.Family);
        if (string.IsNullOrWhiteSpace(prepared.Cli.Family))
        {
            prepared.Cli.Family = prepared.AgentCliFamily;
        }

        if (string.IsNullOrWhiteSpace(prepared.Model.Family))
        {
            prepared.Model.Family = prepared.ModelFamily;
        }

        if (string.IsNullOrWhiteSpace(prepared.Cli.Icon))
        {
            prepared.Cli.Icon = heroIcon?.Trim();
        }

        if (string.IsNullOrWhiteSpace(prepared.AgentCliModelSummary))
        {
            // An explicit summary argument is trimmed and used; only a blank one falls back to
            // building a summary from the prepared configuration.
            prepared.AgentCliModelSummary = string.IsNullOrWhiteSpace(agentCliModelSummary)
                ? BuildAgentCliModelSummary(prepared)
                : agentCliModelSummary.Trim();
        }

        NormalizeEquipmentParameters(prepared);
        ReverseMigrateModelReasoningToAgentSettings(executorType, prepared);
        RemoveUnsupportedCliParameters(executorType, prepared);
        HydrateManagedParametersFromProviderOverrides(executorType, prepared);
        ApplyCopilotFusionTierPolicy(executorType, prepared);
        prepared.AdditionalSettings = BuildAdditionalSettings(
            executorType,
            persistedAdditionalSettings,
            prepared.AdditionalSettings,
            prepared);
        return prepared;
    }

    /// <summary>
    /// Tries "Name Copy", then "Name Copy 2" up to "Name Copy 999", checking each against the
    /// repository by its normalized name. For example, if "Hero Copy" exists but "Hero Copy 2" does
    /// not, the result is "Hero Copy 2". After 999 taken names it appends a GUID in N format (32
    /// hex digits) without a further check.
    /// </summary>
    private async Task<string> GenerateCloneNameAsync(string sourceName)
    {
        for (var index = 1; index < 1000; index++)
        {
            var suffix = index == 1 ? "Copy" : $"Copy {index}";
            var candidate = $"{sourceName} {suffix}";
            if (!await _heroRepository.ExistsByNameAsync(NormalizeName(candidate)))
            {
                return candidate;
            }
        }

        return $"{sourceName} {Guid.NewGuid():N}";
    }

    /// <summary>
    /// Builds a fresh configuration from setting defaults only, with no model resolution or
    /// parameter normalization. The CLI gets no summary, while the model gets the summary from its
    /// settings.
    /// </summary>
    private static HeroConfigurationDto BuildBatchConfiguration(
        HeroAgentCliSettingDto primary,
        HeroModelSettingDto secondary)
    {
        return new HeroConfigurationDto
        {
            Cli = new HeroEquipmentDto
            {
                EquipmentId = primary.Id,
                Name = primary.Name,
                Family = NormalizeFamily(primary.Family),
                Icon = primary.Icon,
                Parameters = new Dictionary<string, string>(primary.DefaultParameters, StringComparer.Ordinal)
            },
            Model = new HeroEquipmentDto
            {
                EquipmentId = secondary.Id,
                Name = secondary.Name,
                Summary = secondary.Summary,
                Family = NormalizeFamily(secondary.Family),
                ParentAgentCliId = secondary.AgentCliId,
                Source = secondary.Source,
                SourceTemplateId = secondary.SourceTemplateId,
                IsReadOnly = secondary.IsReadOnly,
                FieldConstraints = secondary.FieldConstraints.Select(item => new HeroModelFieldConstraintDto
                {
                    Key = item.Key,
                    IsRequired = item.IsRequired,
                    IsReadOnly = item.IsReadOnly,
                    Description = item.Description
                }).ToList(),
                Parameters = new Dictionary<string, string>(secondary.DefaultParameters, StringComparer.Ordinal)
            },
            AgentCliFamily = NormalizeFamily(primary.Family),
            ModelFamily = NormalizeFamily(secondary.Family)
        };
    }

    /// <summary>
    /// Picks the model name in this order: the "model" parameter, the "provider.model" additional
    /// setting, the fallback name, then the model equipment name. The first three are canonicalized
    /// when NormalizeCanonicalSecondaryModelValue returns a value, otherwise trimmed. The result is
    /// empty when all four are blank or missing.
    /// </summary>
    private static string ResolveHeroModel(
        HeroConfigurationDto configuration,
        string? fallbackModelName,
        AIProviderType executorType,
        string? modelEquipmentId)
    {
        if (configuration.Model.Parameters.TryGetValue("model", out var configuredModel) &&
            !string.IsNullOrWhiteSpace(configuredModel))
        {
            return NormalizeCanonicalSecondaryModelValue(configuredModel) ?? configuredModel.Trim();
        }

        if (configuration.AdditionalSettings.TryGetValue("provider.model", out var configuredProviderModel) &&
            !string.IsNullOrWhiteSpace(configuredProviderModel))
        {
            return NormalizeCanonicalSecondaryModelValue(configuredProviderModel) ?? configuredProviderModel.Trim();
        }

        if (!string.IsNullOrWhiteSpace(fallbackModelName))
        {
            return NormalizeCanonicalSecondaryModelValue(fallbackModelName) ?? fallbackModelName.Trim();
        }

        return configuration.Model.Name?.Trim() ?? string.Empty;
    }

    /// <summary>
    /// The catalog snapshot is loaded once and passed to the chosen resolver; an unknown strategy
    /// throws a user-facing error.
    /// </summary>
    private async Task<List<string>> ResolveBatchAvatarIdsAsync(BatchCreateHeroDto input, int count)
    {
        var snapshot = await _heroAvatarCatalogService.GetSnapshotAsync();
        return input.AvatarStrategy switch
        {
            BatchCreateHeroAvatarStrategy.FixedSeries => ResolveFixedSeriesAvatarIds(snapshot, input.AvatarSeriesKey, count),
            // The shared fallback sampling is the random sampling that fills a short catalog.
            BatchCreateHeroAvatarStrategy.Random => ResolveSharedAvatarFallbackIds(snapshot, count),
            BatchCreateHeroAvatarStrategy.SharedCustomAvatar => ResolveSharedAvatarFallbackIds(snapshot, count),
            _ => throw new UserFriendlyException($"Unsupported avatar strategy '{input.AvatarStrategy}'.")
        };
    }

    /// <summary>
    /// Cycles through the selectable entries of the selectable series, ordered by Slot, until count
    /// ids are produced. For example, source [a, b, c] with count 5 yields a, b, c, a, b, and a
    /// count of 0 yields an empty list. A blank key, an unknown or unselectable series, or a series
    /// with no selectable entries each throws.
    /// </summary>
    private static List<string> ResolveFixedSeriesAvatarIds(
        HeroAvatarCatalogSnapshot snapshot,
        string? avatarSeriesKey,
        int count)
    {
        var normalizedSeriesKey = avatarSeriesKey?.Trim();
        if (string.IsNullOrWhiteSpace(normalizedSeriesKey))
        {
            throw new UserFriendlyException("Avatar series key is required when using the fixed-series avatar strategy.");
        }

        if (!snapshot.StylePacksByKey.TryGetValue(normalizedSeriesKey, out var selectedSeries) || !selectedSeries.IsSelectable)
        {
            throw new UserFriendlyException($"Unknown avatar series key '{normalizedSeriesKey}'.");
        }

        var source = selectedSeries.Entries
            .Where(entry => entry.IsSelectable)
            .OrderBy(entry => entry.Slot)
            .Select(entry => entry.Id)
            .ToList();
        if (source.Count == 0)
        {
            throw new UserFriendlyException($"Avatar series '{normalizedSeriesKey}' has no selectable avatars.");
        }

        var resolved = new List<string>(count);
        for (var index = 0; index < count; index++)
        {
            resolved.Add(source[index % source.Count]);
        }

        return resolved;
    }

    /// <summary>
    /// Orders the selectable entries by Order before shuffling, so the shuffle always starts from
    /// the same sequence. It then runs a Fisher–Yates shuffle with Random.Shared, swapping each
    /// position with a random one at or below it. Take returns at most count ids, fewer when the
    /// catalog is shorter, and none when count is 0.
    /// </summary>
    private static List<string> ResolveRandomAvatarIds(HeroAvatarCatalogSnapshot snapshot, int count)
    {
        var source = snapshot.Entries
            .Where(entry => entry.IsSelectable)
            .OrderBy(entry => entry.Order)
            .Select(entry => entry.Id)
            .ToList();
        for (var index = source.Count - 1; index > 0; index--)
        {
            var swapIndex = Random.Shared.Next(index + 1);
            (source[index], source[swapIndex]) = (source[swapIndex], source[index]);
        }

        return source.Take(count).ToList();
    }

    /// <summary>
    /// Samples at least one id even when count is 0, so an empty catalog throws in every case. When
    /// there are enough ids they are returned directly; with count 0 the single sample is dropped
    /// by Take(0). A short catalog is shuffled once and cycled: two ids x, y with count 5 give x,
    /// y, x, y, x.
    /// </summary>
    private static List<string> ResolveSharedAvatarFallbackIds(
        HeroAvatarCatalogSnapshot snapshot,
        int count)
    {
        var sampled = ResolveRandomAvatarIds(snapshot, Math.Max(1, count));
        if (sampled.Count == 0)
        {
            throw new UserFriendlyException("No fallback hero avatars are available for shared custom avatar creation.");
        }

        if (sampled.Count >= count)
        {
            return sampled.Take(count).ToList();
        }

        var extended = new List<string>(count);
        for (var index = 0; index < count; index++)
        {
            extended.Add(sampled[index % sampled.Count]);
        }

        return extended;
    }

    /// <summary>
    /// Returns null for every strategy except SharedCustomAvatar. For that strategy it requires a
    /// trimmed, nonblank id and throws when the shared library grain has no avatar with that id.
    /// </summary>
    private async Task<HeroCustomAvatarDto?> ResolveBatchSharedCustomAvatarAsync(BatchCreateHeroDto input)
    {
        if (input.AvatarStrategy != BatchCreateHeroAvatarStrategy.SharedCustomAvatar)
        {
            return null;
        }

        var avatarId = input.SharedCustomAvatarId?.Trim();
        if (string.IsNullOrWhiteSpace(avatarId))
        {
            throw new UserFriendlyException("Shared custom avatar id is required when using the shared custom avatar strategy.");
        }

        var library = _grainFactory.GetSharedCustomAvatarLibraryGrain();
        var avatar = await library.GetAsync(avatarId);
        if (avatar is null)
        {
            throw new UserFriendlyException($"Unknown shared custom avatar id '{avatarId}'.");
        }

        return avatar;
    }

    private static string NormalizeName(string name) => HeroNames.Normalize(name);

    /// <summary>
    /// Uses the shared JsonOptions, the same options that DeserializeConfiguration reads with.
    /// </summary>
    private static string SerializeConfiguration(HeroConfigurationDto configuration) =>
        JsonSerializer.Serialize(configuration, JsonOptions);

    /// <summary>
    /// Blank text and a JSON null both yield an empty configuration; malformed JSON throws from
    /// JsonSerializer.
    /// </summary>
    private static HeroConfigurationDto DeserializeConfiguration(string configurationJson)
    {
        if (string.IsNullOrWhiteSpace(configurationJson))
        {
            return new HeroConfigurationDto();
        }

        var configuration = JsonSerializer.Deserialize<HeroConfigurationDto>(configurationJson, JsonOptions)
                            ?? new HeroConfigurationDto();
        // Traits are re-cloned so names are trimmed and SortOrder follows list position, whatever
        // was stored.
        configuration.Traits = NormalizeTraitSnapshots(configuration.Traits);
        configuration.AdditionalSettings = NormalizeAdditionalSettings(configuration.AdditionalSettings);
        return configuration;
    }

    /// <summary>
    /// Builds the response in stages, and later steps depend on earlier ones. The stored model id
    /// is reconciled with the settings, missing model metadata is filled, and the configuration is
    /// prepared and then aligned to the matched CLI and model. Families, summary and model name are
    /// derived last from the aligned configuration. Persona and avatar hydration run at the end on
    /// the finished DTO.
    /// </summary>
    private HeroDto MapToDto(Hero hero, HeroSystemSettingsDto settings)
    {
        var dto = ObjectMapper.Map<Hero, HeroDto>(hero);
        dto.Configuration = DeserializeConfiguration(hero.ConfigurationJson);
        // Credentials are removed right after loading, before the configuration is resolved,
        // prepared or returned.
        RemoveJunieCredentials(hero.ExecutorType, dto.Configuration);
        var resolvedModel = ResolveHeroModel(dto.Configuration, dto.Model, hero.ExecutorType, hero.ModelEquipmentId);
        // The CLI is matched by id case-insensitively; with no match, no model lookup or alignment
        // happens.
        var configuredAgentCli = settings.AgentClis.FirstOrDefault(item =>
            string.Equals(item.Id, hero.CliEquipmentId, StringComparison.OrdinalIgnoreCase));
        var normalizedModelEquipmentId = NormalizeLoadedModelId(hero.ModelEquipmentId, resolvedModel, hero.ExecutorType);
        // Looks up the model first by the normalized id, then by the stored id, both scoped to the
        // matched CLI.
        var configuredModel = configuredAgentCli is null
            ? null
            : FindModel(settings, normalizedModelEquipmentId, configuredAgentCli.Id)
              ?? FindModel(settings, hero.ModelEquipmentId, configuredAgentCli.Id);
        var preserveLoadedModelId = configuredModel is not null &&
                                    ShouldPreserveLoadedModelId(
                                        hero.ModelEquipmentId,
                                        dto.Configuration.Model?.EquipmentId,
                                        configuredAgentCli?.Id,
                                        configuredModel);
        // A found model replaces the normalized id unless the preservation rule keeps the stored
        // one.
        if (configuredModel is not null && !preserveLoadedModelId)
        {
            normalizedModelEquipmentId = configuredModel.Id;
        }

        dto.ModelEquipmentId = normalizedModelEquipmentId;
        if (dto.Configuration.Model is not null)
        {
            dto.Configuration.Model.EquipmentId = normalizedModelEquipmentId;
            dto.Configuration.Model.ParentAgentCliId ??= configuredModel?.AgentCliId;
            dto.Configuration.Model.Source ??= configuredModel?.Source;
            // ??= fills only missing metadata; the source template falls back to the stored model
            // id when no model was matched.
            dto.Configuration.Model.SourceTemplateId ??= configuredModel?.SourceTemplateId ?? hero.ModelEquipmentId;
            dto.Configuration.Model.IsReadOnly ??= configuredModel?.IsReadOnly;
            // Constraints are copied only when none were loaded, so stored constraints are kept.
            if (dto.Configuration.Model.FieldConstraints.Count == 0 && configuredModel is not null)
            {
                dto.Configuration.Model.FieldConstraints = configuredModel.FieldConstraints.Select(item => new HeroModelFieldConstraintDto
                {
                    Key = item.Key,
                    IsRequired = item.IsRequired,
                    IsReadOnly = item.IsReadOnly,
                    Description = item.Description
                }).ToList();
            }
        }

        // The DTO's icon, families and summary serve only as fallbacks for values missing from the
        // configuration.
        dto.Configuration = PrepareConfiguration(
            dto.Configuration,
            hero.ExecutorType,
            dto.Icon,
            dto.AgentCliFamily,
            dto.ModelFamily,
            dto.AgentCliModelSummary);
        NormalizeTraitBindingsForResponse(dto.Configuration);
        // Alignment overwrites the model EquipmentId with the settings id, so a preserved id is
        // written back afterwards.
        var configuredModelForAlignment = configuredModel;
        if (configuredAgentCli is not null && configuredModelForAlignment is not null)
        {
            AlignConfigurationToAgentCliContract(
                hero.ExecutorType,
                dto.Configuration,
                configuredAgentCli,
                configuredModelForAlignment);
            if (preserveLoadedModelId && dto.Configuration.Model is not null)
            {
                dto.Configuration.Model.EquipmentId = normalizedModelEquipmentId;
            }
        }

        // The family comes from the configuration, then the equipment, then inference from the
        // executor type, CLI id and CLI name.
        dto.AgentCliFamily = NormalizeFamily(dto.Configuration.AgentCliFamily
                                             ?? dto.Configuration.Cli?.Family
                                             ?? InferAgentCliFamily(hero.ExecutorType, hero.CliEquipmentId, dto.Configuration.Cli?.Name));
        dto.ModelFamily = NormalizeFamily(dto.Configuration.ModelFamily
                                          ?? dto.Configuration.Model?.Family
                                          ?? InferModelFamily(dto.ModelEquipmentId, dto.Configuration.Model?.Parameters, dto.Configuration.Model?.Name));
        dto.AgentCliModelSummary = string.IsNullOrWhiteSpace(dto.Configuration.AgentCliModelSummary)
            ? BuildAgentCliModelSummary(dto.Configuration)
            : dto.Configuration.AgentCliModelSummary;
        // Written back so the DTO's top-level fields and its configuration report the same
        // families and summary.
        dto.Configuration.AgentCliFamily = dto.AgentCliFamily;
        dto.Configuration.ModelFamily = dto.ModelFamily;
        dto.Configuration.AgentCliModelSummary = dto.AgentCliModelSummary;
        // Recomputed after alignment, because alignment may have changed the "model" parameter.
        dto.Model = ResolveHeroModel(dto.Configuration, dto.Model, hero.ExecutorType, dto.ModelEquipmentId);
        if (dto.Configuration.Cli is not null)
        {
            dto.Configuration.Cli.Family ??= dto.AgentCliFamily;
            dto.Configuration.Cli.Icon ??= dto.Icon;
        }

        if (dto.Configuration.Model is not null)
        {
            dto.Configuration.Model.Family ??= dto.ModelFamily;
        }

        HydratePersonaForResponse(hero, dto);
        HydrateCustomAvatarForResponse(hero, dto);
        return dto;
    }

    /// <summary>
    /// Returns only the items of the preset provider's current snapshot.
    /// </summary>
    private async Task<IReadOnlyList<HeroAgentCliSettingConfiguration>> GetConfiguredAgentClisAsync(
        CancellationToken cancellationToken = default)
    {
        var snapshot = await _heroAgentCliPresetProvider.GetSnapshotAsync(cancellationToken);
        return snapshot.Items;
    }

    /// <summary>
    /// Accepts a null configuration by reading every field through ?., which gives equipment from
    /// CloneEquipment(null), an empty additional-settings dictionary, and null style and built-in
    /// skills. Non-null dictionaries are copied with ordinal keys, so edits to the clone do not
    /// reach the source dictionaries.
    /// </summary>
    private static HeroConfigurationDto CloneConfiguration(HeroConfigurationDto configuration) =>
        new()
        {
            Cli = CloneEquipment(configuration?.Cli),
            Model = CloneEquipment(configuration?.Model),
            Style = configuration?.Style is null ? null : CloneEquipment(configuration.Style),
            AgentCliFamily = configuration?.AgentCliFamily,
            ModelFamily = configuration?.ModelFamily,
            AgentCliModelSummary = configuration?.AgentCliModelSummary,
            Traits = CloneTraits(configuration?.Traits),
            AdditionalSettings = configuration?.AdditionalSettings is null
                ? new Dictionary<string, string>()
                : new Dictionary<string, string>(configuration.AdditionalSettings, StringComparer.Ordinal),
            BuiltInSkills = configuration?.BuiltInSkills is null
                ? null
                : new Dictionary<string, string>(configuration.BuiltInSkills, StringComparer.Ordinal)
        };

    /// <summary>
    /// Returns false without a CLI id, and false unless the stored id equals the resolved model's
    /// SourceTemplateId (case-insensitive). Past those checks, the stored id is kept when
    /// ShouldKeepRequestedModelId accepts it or when the legacy Codebuddy case matches.
    /// </summary>
    private static bool ShouldPreserveLoadedModelId(
        string? persistedModelEquipmentId,
        string? persistedConfigurationModelEquipmentId,
        string? agentCliId,
        HeroModelSettingDto resolvedModel)
    {
        if (string.IsNullOrWhiteSpace(agentCliId))
        {
            return false;
        }

        if (!string.Equals(persistedModelEquipmentId, resolvedModel.SourceTemplateId, StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }

        return ShouldKeepRequestedModelId(persistedModelEquipmentId, agentCliId) ||
               IsLegacyGlm50CodebuddyModel(
                   persistedModelEquipmentId,
                   persistedConfigurationModelEquipmentId,
                   agentCliId);
    }

    /// <summary>
    /// True only when the stored id is Glm50CodebuddyModelId, the configuration's model id matches
    /// the stored id, and the CLI id is "profession-codebuddy"; all three comparisons are
    /// case-insensitive.
    /// </summary>
    private static bool IsLegacyGlm50CodebuddyModel(
        string? persistedModelEquipmentId,
        string? persistedConfigurationModelEquipmentId,
        string? agentCliId)
    {
        return string.Equals(persistedModelEquipmentId, Glm50CodebuddyModelId, StringComparison.OrdinalIgnoreCase) &&
               string.Equals(persistedConfigurationModelEquipmentId, persistedModelEquipmentId, StringComparison.OrdinalIgnoreCase) &&
               string.Equals(agentCliId, "profession-codebuddy", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Stops at the first invalid trait and reports its 1-based position, checking the name before
    /// the prompt. A null trait fails on its name, and a null sequence is accepted.
    /// </summary>
    private static void ValidateTraitSnapshots(IEnumerable<HeroTraitDto>? traits)
    {
        if (traits is null)
        {
            return;
        }

        var index = 0;
        foreach (var trait in traits)
        {
            var sequence = index + 1;
            if (string.IsNullOrWhiteSpace(trait?.Name))
            {
                throw new UserFriendlyException($"Trait #{sequence} name is required.");
            }

            if (string.IsNullOrWhiteSpace(trait?.Prompt))
            {
                throw new UserFriendlyException($"Trait #{sequence} prompt is required.");
            }

            index++;
        }
    }

    /// <summary>
    /// Select with CloneTrait uses the index overload, so SortOrder becomes the 0-based position; a
    /// null input gives an empty list.
    /// </summary>
    private static List<HeroTraitDto> NormalizeTraitSnapshots(IEnumerable<HeroTraitDto>? traits)
    {
        return traits?.Select(CloneTrait).ToList() ?? [];
    }

    private static List<HeroTraitDto> CloneTraits(IEnumerable<HeroTraitDto>? traits)
    {
        return NormalizeTraitSnapshots(traits);
    }

    /// <summary>
    /// Optional text fields become null when blank and are trimmed otherwise, while Name and Prompt
    /// become empty strings when missing. A null trait therefore yields an entry with empty name
    /// and prompt and only its position set.
    /// </summary>
    private static HeroTraitDto CloneTrait(HeroTraitDto? trait, int index)
    {
        return new HeroTraitDto
        {
            SourceTraitId = string.IsNullOrWhiteSpace(trait?.SourceTraitId) ? null : trait.SourceTraitId.Trim(),
            TraitCatalogId = string.IsNullOrWhiteSpace(trait?.TraitCatalogId) ? null : trait.TraitCatalogId.Trim(),
            Name = trait?.Name?.Trim() ?? string.Empty,
            Summary = string.IsNullOrWhiteSpace(trait?.Summary) ? null : trait.Summary.Trim(),
            Prompt = trait?.Prompt?.Trim() ?? string.Empty,
            PromptPath = string.IsNullOrWhiteSpace(trait?.PromptPath) ? null : trait.PromptPath.Trim(),
            SortOrder = index
        };
    }
}
