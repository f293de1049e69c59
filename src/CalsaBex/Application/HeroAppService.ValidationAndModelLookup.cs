/*
 * Validates hero create and update input against the system settings catalog, maps requested model
 * ids to catalog model settings, and checks model strings for consistency. It also deletes and
 * clones heroes. ValidateAsync runs cheap field and slot-versus-snapshot checks first. It then
 * looks up the AgentCLI in settings.AgentClis and the model through FindModel, and it finishes
 * with an async repository check for a duplicate name. FindModel, CloneModelForPrimary and
 * ShouldKeepRequestedModelId decide which catalog entry a model id resolves to. ResolveModel,
 * MatchesModel and ValidateModelConsistency compare configured model strings with the catalog
 * entry's "model" default parameter, and NormalizeLoadedModelId maps a stored effective model
 * value back to a model id.
 */
using CalsaBex.Application.Contracts;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.ClaudeHelper;
using CalsaBex.Dlc;
using CalsaBex.DomainServices;
using CalsaBex.DomainServices.Contracts;
using CalsaBex.Orleans;
using CalsaBex.Models;
using TallaTia.Libs.Providers;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System.Net.Http;
using System.Text.Json;
using Volo.Abp;
using Volo.Abp.Application.Services;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.Uow;
using Volo.Abp.Validation;

namespace CalsaBex.Application;

/// <summary>
/// Provides management operations for hero equipment snapshots.
/// </summary>
public partial class HeroAppService : ApplicationService, IHeroAppService
{
    /// <summary>
    /// Stops at the first failed rule by throwing a UserFriendlyException logged at Warning level,
    /// so the order of the checks decides which message the caller sees. currentHeroId is passed
    /// only to the duplicate-name query, so an update can keep the hero's own name.
    /// </summary>
    private async Task ValidateAsync(
        string name,
        AIProviderType executorType,
        string? cliEquipmentId,
        string? modelEquipmentId,
        string? styleEquipmentId,
        HeroConfigurationDto? configuration,
        HeroSystemSettingsDto settings,
        HeroId? currentHeroId = null)
    {
        if (string.IsNullOrWhiteSpace(name))
        {
            throw new UserFriendlyException("Hero name is required.", null, null, null, LogLevel.Warning);
        }

        // Enum.IsDefined rejects numeric values with no named member, such as (AIProviderType)999
        // arriving from a deserialized request.
        if (!Enum.IsDefined(executorType))
        {
            throw new UserFriendlyException("Executor type is invalid.", null, null, null, LogLevel.Warning);
        }

        // Runs before the required-slot checks, so any error it raises is reported ahead of a
        // missing AgentCLI or model.
        ValidateProviderOverrides(executorType, configuration);

        if (string.IsNullOrWhiteSpace(cliEquipmentId))
        {
            throw new UserFriendlyException("AgentCLI is required.", null, null, null, LogLevel.Warning);
        }

        if (string.IsNullOrWhiteSpace(modelEquipmentId))
        {
            throw new UserFriendlyException("Model is required.", null, null, null, LogLevel.Warning);
        }

        // The null-conditional also covers a null configuration, so every later line can
        // dereference configuration and configuration.Cli without further checks.
        if (configuration?.Cli is null || string.IsNullOrWhiteSpace(configuration.Cli.EquipmentId))
        {
            throw new UserFriendlyException("AgentCLI snapshot is required.", null, null, null, LogLevel.Warning);
        }

        if (string.IsNullOrWhiteSpace(configuration.Cli.Name))
        {
            throw new UserFriendlyException("AgentCLI name is required.", null, null, null, LogLevel.Warning);
        }

        if (configuration.Model is null || string.IsNullOrWhiteSpace(configuration.Model.EquipmentId))
        {
            throw new UserFriendlyException("Model snapshot is required.", null, null, null, LogLevel.Warning);
        }

        if (string.IsNullOrWhiteSpace(configuration.Model.Name))
        {
            throw new UserFriendlyException("Model name is required.", null, null, null, LogLevel.Warning);
        }

        ValidateTraitSnapshots(configuration.Traits);

        // Slot and snapshot ids are compared ordinally and case-sensitively, so "Abc" and "abc"
        // fail here, although the catalog lookup below ignores case.
        if (!string.Equals(configuration.Cli.EquipmentId, cliEquipmentId, StringComparison.Ordinal))
        {
            throw new UserFriendlyException("AgentCLI slot and snapshot must reference the same template.", null, null, null, LogLevel.Warning);
        }

        if (!string.Equals(configuration.Model.EquipmentId, modelEquipmentId, StringComparison.Ordinal))
        {
            throw new UserFriendlyException("Model slot and snapshot must reference the same template.", null, null, null, LogLevel.Warning);
        }

        // The Fengluo slot is optional, and its slot and snapshot must be either both blank or
        // both set to the same id. For example, slot "x" with no snapshot fails at the first
        // check, a blank slot with snapshot "x" fails at the second, and "x" against "y" fails at
        // the third.
        var styleSnapshotEquipmentId = configuration.Style?.EquipmentId;
        if (!string.IsNullOrWhiteSpace(styleEquipmentId) && string.IsNullOrWhiteSpace(styleSnapshotEquipmentId))
        {
            throw new UserFriendlyException("Fengluo snapshot is required when the Fengluo slot is used.", null, null, null, LogLevel.Warning);
        }

        if (string.IsNullOrWhiteSpace(styleEquipmentId) && !string.IsNullOrWhiteSpace(styleSnapshotEquipmentId))
        {
            throw new UserFriendlyException("Fengluo slot and snapshot must stay in sync.", null, null, null, LogLevel.Warning);
        }

        if (!string.IsNullOrWhiteSpace(styleEquipmentId)
            && !string.Equals(styleEquipmentId, styleSnapshotEquipmentId, StringComparison.Ordinal))
        {
            throw new UserFriendlyException("Fengluo slot and snapshot must reference the same template.", null, null, null, LogLevel.Warning);
        }

        if (!string.IsNullOrWhiteSpace(styleSnapshotEquipmentId)
            && string.IsNullOrWhiteSpace(configuration.Style?.Name))
        {
            throw new UserFriendlyException("Fengluo name is required when the Fengluo slot is used.", null, null, null, LogLevel.Warning);
        }

        // The top-level AgentCliFamily and the CLI snapshot's own Family must agree before either
        // one is used as the expected family.
        if (!FamiliesMatch(configuration.AgentCliFamily, configuration.Cli.Family))
        {
            throw new UserFriendlyException("AgentCLI family metadata is inconsistent.", null, null, null, LogLevel.Warning);
        }

        // The expected family comes from the first non-null source: the explicit configuration
        // family, then the snapshot family, and finally a value inferred from the executor type,
        // id and name.
        var expectedAgentCliFamily = NormalizeFamily(
            configuration.AgentCliFamily
            ?? configuration.Cli.Family
            ?? InferAgentCliFamily(executorType, cliEquipmentId, configuration.Cli.Name));
        var expectedModelFamily = NormalizeFamily(
            configuration.ModelFamily
            ?? configuration.Model.Family
            ?? InferModelFamily(modelEquipmentId, configuration.Model.Parameters, configuration.Model.Name));

        // Matches case-insensitively and takes the first entry, so duplicate ids that differ only
        // in case resolve to the earlier entry.
        var agentCliSetting = settings.AgentClis.FirstOrDefault(
            item => string.Equals(item.Id, cliEquipmentId, StringComparison.OrdinalIgnoreCase));

        if (agentCliSetting is null)
        {
            throw new UserFriendlyException($"Unknown AgentCLI id '{cliEquipmentId}'.", null, null, null, LogLevel.Warning);
        }

        // Passes the catalog entry's Id rather than the raw request id, so the model search uses
        // the catalog's casing of the CLI id.
        var modelSetting = FindModel(settings, modelEquipmentId, agentCliSetting.Id);
        if (modelSetting is null)
        {
            throw new UserFriendlyException($"Unknown model id '{modelEquipmentId}'.", null, null, null, LogLevel.Warning);
        }

        // The family declared in the catalog must agree with the family the configuration claims
        // or implies for the CLI.
        var expectedCliFamily = NormalizeFamily(agentCliSetting.Family);
        if (!FamiliesMatch(expectedAgentCliFamily, expectedCliFamily))
        {
            throw new UserFriendlyException("AgentCLI family metadata is inconsistent.", null, null, null, LogLevel.Warning);
        }

        var expectedProfileFamily = NormalizeFamily(modelSetting.Family);
        expectedModelFamily ??= expectedProfileFamily;

        // The name is normalized before the lookup, so names that differ only in ways
        // NormalizeName removes count as duplicates.
        var normalizedName = NormalizeName(name);
        if (await _heroRepository.ExistsByNameAsync(normalizedName, currentHeroId))
        {
            throw new UserFriendlyException("A hero with this name already exists.", null, null, null, LogLevel.Warning);
        }
    }

    /// <summary>
    /// EnsureEditable runs before anything is removed, so a hero that is not editable throws and
    /// its record, cache entry, files and scenario links stay intact. The cleanup steps run only
    /// after the repository delete call returns.
    /// </summary>
    public async Task DeleteAsync(Guid id)
    {
        var hero = await _heroRepository.GetAsync(HeroId.From(id));
        hero.EnsureEditable();
        await _heroRepository.DeleteAsync(hero);
        _heroBuiltInSkillSettings.Invalidate(hero.Id.ToString());
        DeleteHeroPersonaFiles(hero.Id);
        await RemoveHeroFromScenariosAsync(hero.Id);
    }

    /// <summary>
    /// Copies an existing hero under a new id and a generated name. The configuration is rebuilt
    /// from the source JSON: Junie credentials for the source executor type are stripped, trait
    /// prompts are loaded from files and then normalized for storage, and the avatar and persona
    /// snapshots are written for the new id.
    /// </summary>
    public async Task<HeroDto> CloneAsync(Guid id)
    {
        var source = await _heroRepository.GetAsync(HeroId.From(id));
        var cloneName = await GenerateCloneNameAsync(source.Name);
        var clonedConfiguration = DeserializeConfiguration(source.ConfigurationJson);
        RemoveJunieCredentials(source.ExecutorType, clonedConfiguration);
        HydrateTraitPromptsFromFiles(clonedConfiguration);
        NormalizeTraitBindingsForPersistence(clonedConfiguration);
        // The new id is created before the avatar and persona steps because both take it as an
        // argument to store copies under the clone.
        var cloneId = HeroId.New();
        var customAvatarSnapshot = await ResolveCustomAvatarForCloneAsync(source, cloneId, clonedConfiguration);
        ApplyHeroCustomAvatarSettings(clonedConfiguration, customAvatarSnapshot, ReadUseCustomAvatarFromConfiguration(clonedConfiguration));
        var personaSnapshots = PersistPersonaSnapshots(cloneId, clonedConfiguration, ResolveSoulText(source));

        // Most scalar fields are copied from the source. The configuration JSON, soul text and
        // soul path come from the persona snapshots written for the clone rather than from the
        // source hero.
        var clone = new Hero(
            cloneId,
            cloneName,
            source.ExecutorType,
            source.IsEnabled,
            source.CliEquipmentId,
            source.ModelEquipmentId,
            source.StyleEquipmentId,
            SerializeConfiguration(personaSnapshots.Configuration),
            source.Icon,
            source.Description,
            personaSnapshots.Soul,
            source.SoulCatalogId,
            source.SoulDisplayName,
            source.SoulStyleType,
            source.SoulSummary,
            source.Model,
            false,
            false,
            source.SortOrder,
            source.Id,
            personaSnapshots.SoulPath);
        await _heroRepository.InsertAsync(clone);
        await SyncHeroScenarioSummaryAsync(clone);
        // Settings are rebuilt after the insert so that MapToDto can resolve catalog data for the
        // returned DTO.
        var settings = await BuildHeroSystemSettingsAsync(default);
        return MapToDto(clone, settings);
    }

    /// <summary>
    /// Uses the same case-insensitive first-match lookup as ValidateAsync and throws the same
    /// message when no entry matches.
    /// </summary>
    private static HeroAgentCliSettingDto GetRequiredAgentCli(
        HeroSystemSettingsDto settings,
        string? cliEquipmentId)
    {
        return settings.AgentClis.FirstOrDefault(item => string.Equals(item.Id, cliEquipmentId, StringComparison.OrdinalIgnoreCase))
               ?? throw new UserFriendlyException($"Unknown AgentCLI id '{cliEquipmentId}'.", null, null, null, LogLevel.Warning);
    }

    /// <summary>
    /// Searches in four steps: Id with matching AgentCliId, then SourceTemplateId with matching
    /// AgentCliId, then Id for any CLI, then SourceTemplateId for any CLI. All comparisons ignore
    /// case. For example, with a catalog holding only {Id "m-a", AgentCliId "cli-1"}, a request for
    /// ("m-a", "cli-2") misses the first two steps, hits the third, and returns a copy bound to
    /// "cli-2".
    /// </summary>
    private static HeroModelSettingDto? FindModel(
        HeroSystemSettingsDto settings,
        string? modelEquipmentId,
        string? agentCliId)
    {
        var exactMatch = settings.Models.FirstOrDefault(
            item => string.Equals(item.Id, modelEquipmentId, StringComparison.OrdinalIgnoreCase) &&
                    string.Equals(item.AgentCliId, agentCliId, StringComparison.OrdinalIgnoreCase))
            ?? settings.Models.FirstOrDefault(
                item => string.Equals(item.SourceTemplateId, modelEquipmentId, StringComparison.OrdinalIgnoreCase) &&
                        string.Equals(item.AgentCliId, agentCliId, StringComparison.OrdinalIgnoreCase));

        if (exactMatch is not null)
        {
            // A CLI-bound match is normally returned as the catalog instance itself. For the pairs
            // that ShouldKeepRequestedModelId accepts, a match made through SourceTemplateId is
            // copied so that the result carries the requested id instead of the entry's own Id.
            if (ShouldKeepRequestedModelId(modelEquipmentId, agentCliId)
                && string.Equals(exactMatch.SourceTemplateId, modelEquipmentId, StringComparison.OrdinalIgnoreCase))
            {
                return CloneModelForPrimary(exactMatch, agentCliId, modelEquipmentId);
            }

            return exactMatch;
        }

        var fallback = settings.Models.FirstOrDefault(
                           item => string.Equals(item.Id, modelEquipmentId, StringComparison.OrdinalIgnoreCase))
                       ?? settings.Models.FirstOrDefault(
                           item => string.Equals(item.SourceTemplateId, modelEquipmentId, StringComparison.OrdinalIgnoreCase));

        if (fallback is null)
        {
            return null;
        }

        // Any match found without the CLI binding is copied so that its Id and AgentCliId reflect
        // what was requested.
        return CloneModelForPrimary(fallback, agentCliId, modelEquipmentId);
    }

    private static HeroModelSettingDto GetRequiredModel(
        HeroSystemSettingsDto settings,
        string? modelEquipmentId,
        string? agentCliId)
    {
        return FindModel(settings, modelEquipmentId, agentCliId)
               ?? throw new UserFriendlyException($"Unknown model id '{modelEquipmentId}'.", null, null, null, LogLevel.Warning);
    }

    /// <summary>
    /// Builds a new DTO whose Id is the requested id and whose AgentCliId is the requested CLI.
    /// CompatiblePrimaryFamilies, DefaultParameters and FieldConstraints are rebuilt as new
    /// collections, so edits to these in the copy leave the catalog entry unchanged.
    /// SourceTemplateId falls back to the original Id, so the copy still points to its template.
    /// </summary>
    private static HeroModelSettingDto CloneModelForPrimary(
        HeroModelSettingDto model,
        string? agentCliId,
        string? requestedModelEquipmentId)
    {
        return new HeroModelSettingDto
        {
            Id = requestedModelEquipmentId,
            Name = model.Name,
            Family = model.Family,
            Summary = model.Summary,
            Icon = model.Icon,
            SourceLabel = model.SourceLabel,
            SortOrder = model.SortOrder,
            IsReadOnly = model.IsReadOnly,
            IsEditable = model.IsEditable,
            Source = model.Source,
            SourceTemplateId = model.SourceTemplateId ?? model.Id,
            MagpieCapabilities = model.MagpieCapabilities,
            AgentCliId = agentCliId,
            AgentCliFamily = model.AgentCliFamily,
            CompatiblePrimaryFamilies = [.. model.CompatiblePrimaryFamilies],
            DefaultParameters = new Dictionary<string, string>(model.DefaultParameters, StringComparer.OrdinalIgnoreCase),
            FieldConstraints = model.FieldConstraints
                .Select(item => new HeroModelFieldConstraintDto
                {
                    Key = item.Key,
                    IsRequired = item.IsRequired,
                    IsReadOnly = item.IsReadOnly,
                    Description = item.Description
                })
                .ToList()
        };
    }

    /// <summary>
    /// The &amp;&amp; operator binds tighter than ||, so this returns true for exactly two
    /// case-insensitive pairs: Glm5TurboModelId with "profession-codebuddy", and MinimaxM25ModelId
    /// with "profession-hermes".
    /// </summary>
    private static bool ShouldKeepRequestedModelId(string? requestedModelEquipmentId, string? agentCliId)
    {
        return string.Equals(requestedModelEquipmentId, Glm5TurboModelId, StringComparison.OrdinalIgnoreCase)
               && string.Equals(agentCliId, "profession-codebuddy", StringComparison.OrdinalIgnoreCase)
               || string.Equals(requestedModelEquipmentId, MinimaxM25ModelId, StringComparison.OrdinalIgnoreCase)
               && string.Equals(agentCliId, "profession-hermes", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Trims the id and returns an empty string, not null, for null or blank input. For KimiCli
    /// only, ids listed in KimiLegacyModelIds are replaced by KimiK25ModelId.
    /// </summary>
    private static string? NormalizeRequestedModelId(string? modelEquipmentId, AIProviderType? executorType = null)
    {
        var normalized = modelEquipmentId?.Trim();
        if (string.IsNullOrWhiteSpace(normalized))
        {
            return string.Empty;
        }

        if (executorType == AIProviderType.KimiCli && KimiLegacyModelIds.Contains(normalized))
        {
            return KimiK25ModelId;
        }

        return normalized;
    }

    private static bool CanReplayCreateRequest(
        Hero existingHero,
        CreateHeroDto input,
        string? normalizedModelEquipmentId)
    {
        return true;
    }

    /// <summary>
    /// Starts from the normalized requested id and refines it only within that id's own family,
    /// using the effective model value. For example, requested Glm5ModelId with effective
    /// Glm51ModelValue returns Glm51ModelId. Requested Gpt54ModelId with effective Glm52ModelValue
    /// stays Gpt54ModelId, because only the GPT branch is tried.
    /// </summary>
    private static string? NormalizeLoadedModelId(
        string? modelEquipmentId,
        string? effectiveModel,
        AIProviderType executorType)
    {
        var normalizedRequested = NormalizeRequestedModelId(modelEquipmentId, executorType);
        var normalizedEffectiveModel = NormalizeCanonicalSecondaryModelValue(effectiveModel);
        // A blank effective model gives no evidence to refine with, so the requested id is
        // returned as normalized.
        if (string.IsNullOrWhiteSpace(normalizedEffectiveModel))
        {
            return normalizedRequested;
        }

        if (IsGlm5FamilyModelId(normalizedRequested))
        {
            if (string.Equals(normalizedEffectiveModel, Glm52ModelValue, StringComparison.OrdinalIgnoreCase))
            {
                return Glm52ModelId;
            }

            if (string.Equals(normalizedEffectiveModel, Glm51ModelValue, StringComparison.OrdinalIgnoreCase))
            {
                return Glm51ModelId;
            }

            if (string.Equals(normalizedEffectiveModel, Glm5TurboModelValue, StringComparison.OrdinalIgnoreCase))
            {
                return Glm5TurboModelId;
            }

            if (string.Equals(normalizedEffectiveModel, Glm50CodebuddyModelValue, StringComparison.OrdinalIgnoreCase))
            {
                return Glm50CodebuddyModelId;
            }

            if (string.Equals(normalizedEffectiveModel, Glm5ModelValue, StringComparison.OrdinalIgnoreCase))
            {
                return Glm5ModelId;
            }
        }

        if (IsMinimaxFamilyModelId(normalizedRequested))
        {
            if (string.Equals(normalizedEffectiveModel, MinimaxM27HighSpeedModelValue, StringComparison.OrdinalIgnoreCase))
            {
                return MinimaxM27HighSpeedModelId;
            }

            if (string.Equals(normalizedEffectiveModel, MinimaxM27ModelValue, StringComparison.OrdinalIgnoreCase))
            {
                return MinimaxM27ModelId;
            }

            if (string.Equals(normalizedEffectiveModel, MinimaxM25ModelValue, StringComparison.OrdinalIgnoreCase))
            {
                return MinimaxM25ModelId;
            }
        }

        if (IsGpt5FamilyModelId(normalizedRequested))
        {
            if (string.Equals(normalizedEffectiveModel, Gpt55ModelValue, StringComparison.OrdinalIgnoreCase))
            {
                return Gpt55ModelId;
            }

            if (string.Equals(normalizedEffectiveModel, Gpt54ModelValue, StringComparison.OrdinalIgnoreCase))
            {
                return Gpt54ModelId;
            }
        }

        // Reached when the effective value matches no member of the requested id's family, so the
        // stored id is kept instead of being switched.
        return normalizedRequested;
    }

    /// <summary>
    /// Every path returns the trimmed input with its case preserved, so the result is the trimmed
    /// value, or null when the input is null or blank. Callers rely on that null, for example
    /// through the "?? value.Trim()" fallbacks below.
    /// </summary>
    private static string? NormalizeCanonicalSecondaryModelValue(string? model)
    {
        var normalized = model?.Trim();
        if (string.IsNullOrWhiteSpace(normalized))
        {
            return null;
        }

        if (string.Equals(normalized, Glm5ModelValue, StringComparison.OrdinalIgnoreCase))
        {
            return normalized;
        }

        if (string.Equals(normalized, Glm5TurboModelValue, StringComparison.OrdinalIgnoreCase))
        {
            return normalized;
        }

        if (string.Equals(normalized, Glm50CodebuddyModelValue, StringComparison.OrdinalIgnoreCase))
        {
            return normalized;
        }

        if (string.Equals(normalized, Glm52ModelValue, StringComparison.OrdinalIgnoreCase))
        {
            return normalized;
        }

        if (string.Equals(normalized, Glm51ModelValue, StringComparison.OrdinalIgnoreCase))
        {
            return normalized;
        }

        if (string.Equals(normalized, MinimaxM27ModelValue, StringComparison.OrdinalIgnoreCase))
        {
            return normalized;
        }

        if (string.Equals(normalized, MinimaxM27HighSpeedModelValue, StringComparison.OrdinalIgnoreCase))
        {
            return normalized;
        }

        if (string.Equals(normalized, MinimaxM25ModelValue, StringComparison.OrdinalIgnoreCase))
        {
            return normalized;
        }

        if (string.Equals(normalized, Gpt55ModelValue, StringComparison.OrdinalIgnoreCase))
        {
            return normalized;
        }

        if (string.Equals(normalized, Gpt54ModelValue, StringComparison.OrdinalIgnoreCase))
        {
            return normalized;
        }

        if (IsClaudeOpus4ModelValue(normalized))
        {
            return normalized;
        }

        return normalized;
    }

    /// <summary>
    /// Checks case-insensitively whether the id is one of the listed GLM 5 family ids. The Minimax
    /// and GPT 5 helpers below work the same way for their own lists.
    /// </summary>
    private static bool IsGlm5FamilyModelId(string? normalizedId)
    {
        return string.Equals(normalizedId, Glm5ModelId, StringComparison.OrdinalIgnoreCase)
               || string.Equals(normalizedId, Glm5TurboModelId, StringComparison.OrdinalIgnoreCase)
               || string.Equals(normalizedId, Glm50CodebuddyModelId, StringComparison.OrdinalIgnoreCase)
               || string.Equals(normalizedId, Glm51ModelId, StringComparison.OrdinalIgnoreCase)
               || string.Equals(normalizedId, Glm52ModelId, StringComparison.OrdinalIgnoreCase);
    }

    private static bool IsMinimaxFamilyModelId(string? normalizedId)
    {
        return string.Equals(normalizedId, MinimaxM27ModelId, StringComparison.OrdinalIgnoreCase)
               || string.Equals(normalizedId, MinimaxM27HighSpeedModelId, StringComparison.OrdinalIgnoreCase)
               || string.Equals(normalizedId, MinimaxM25ModelId, StringComparison.OrdinalIgnoreCase);
    }

    private static bool IsGpt5FamilyModelId(string? normalizedId)
    {
        return string.Equals(normalizedId, Gpt55ModelId, StringComparison.OrdinalIgnoreCase)
               || string.Equals(normalizedId, Gpt54ModelId, StringComparison.OrdinalIgnoreCase);
    }

    private static bool IsClaudeOpus4ModelValue(string? normalizedModel)
    {
        return string.Equals(normalizedModel, ClaudeOpus4ModelValue, StringComparison.OrdinalIgnoreCase)
               || string.Equals(normalizedModel, ClaudeOpus46ModelValue, StringComparison.OrdinalIgnoreCase)
               || string.Equals(normalizedModel, ClaudeOpus47ModelValue, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Returns null when the executor has no managed runtime model, which is KimiCli here. It also
    /// returns null when the setting's default parameters have no non-blank "model" entry. A null
    /// result makes ValidateModelConsistency skip its checks entirely.
    /// </summary>
    private static string? ResolveModel(
        AIProviderType executorType,
        HeroModelSettingDto modelSetting)
    {
        if (!SupportsManagedRuntimeModel(executorType))
        {
            return null;
        }

        if (!modelSetting.DefaultParameters.TryGetValue("model", out var model) || string.IsNullOrWhiteSpace(model))
        {
            return null;
        }

        return NormalizeCanonicalSecondaryModelValue(model);
    }

    /// <summary>
    /// Compares the trimmed candidate with the expected value, ignoring case. For the
    /// ClaudeOpus4ModelId setting only, any of the three Opus 4 values accepts any other; for
    /// example, ClaudeOpus46ModelValue matches an expected ClaudeOpus47ModelValue.
    /// </summary>
    private static bool MatchesModel(
        AIProviderType executorType,
        string? modelEquipmentId,
        string? candidateModel,
        string expectedModel)
    {
        var normalizedCandidateModel = NormalizeCanonicalSecondaryModelValue(candidateModel);

        if (string.Equals(modelEquipmentId, ClaudeOpus4ModelId, StringComparison.OrdinalIgnoreCase)
            && normalizedCandidateModel is not null
            && IsClaudeOpus4ModelValue(normalizedCandidateModel)
            && IsClaudeOpus4ModelValue(expectedModel))
        {
            return true;
        }

        return string.Equals(normalizedCandidateModel, expectedModel, StringComparison.OrdinalIgnoreCase);
    }

    private static bool SupportsManagedRuntimeModel(AIProviderType executorType)
    {
        return executorType != AIProviderType.KimiCli;
    }

    /// <summary>
    /// Does nothing when the setting has no expected model. Otherwise, each non-blank candidate
    /// among the configuration parameter, the submitted provider.model and the stored
    /// provider.model must match the expected value. The free-form requestedModel is checked only
    /// when none of those candidates is present.
    /// </summary>
    private static void ValidateModelConsistency(
        AIProviderType executorType,
        string? requestedModel,
        HeroConfigurationDto configuration,
        HeroModelSettingDto model,
        IReadOnlyDictionary<string, string>? submittedAdditionalSettings = null,
        IReadOnlyDictionary<string, string>? persistedAdditionalSettings = null)
    {
        var expectedModel = ResolveModel(executorType, model);
        if (string.IsNullOrWhiteSpace(expectedModel))
        {
            return;
        }

        // The optional dictionaries are copied with an ordinal comparer before normalization, and
        // null is passed through as null.
        var normalizedSubmittedAdditionalSettings = NormalizeAdditionalSettings(
            submittedAdditionalSettings is null
                ? null
                : new Dictionary<string, string>(submittedAdditionalSettings, StringComparer.Ordinal));
        var configurationModel = configuration.Model.Parameters.TryGetValue("model", out var modelValue)
            ? modelValue
            : null;
        var additionalSettingsModel = configuration.AdditionalSettings.TryGetValue("provider.model", out var rawValue)
            ? rawValue
            : null;
        var submittedProviderModel = normalizedSubmittedAdditionalSettings.TryGetValue("provider.model", out var rawSubmittedValue)
            ? rawSubmittedValue
            : null;
        var normalizedPersistedAdditionalSettings = NormalizeAdditionalSettings(
            persistedAdditionalSettings is null
                ? null
                : new Dictionary<string, string>(persistedAdditionalSettings, StringComparer.Ordinal));
        var persistedProviderModel = normalizedPersistedAdditionalSettings.TryGetValue("provider.model", out var rawPersistedValue)
            ? rawPersistedValue
            : null;
        // The submitted provider.model becomes a candidate only when
        // ShouldValidateSubmittedProviderModel approves it. Otherwise its slot below is null and
        // the loop skips it.
        var shouldValidateSubmittedProviderModel = ShouldValidateSubmittedProviderModel(
            submittedProviderModel,
            configurationModel,
            additionalSettingsModel,
            persistedProviderModel);
        var candidates = new[]
        {
            ("configuration.model.parameters.model", configurationModel),
            ("submitted.additionalSettings.model",
                shouldValidateSubmittedProviderModel
                    ? submittedProviderModel
                    : null),
            ("provider.model", additionalSettingsModel)
        };

        // Computed before the loop, because any present candidate means requestedModel is not
        // checked at all.
        var hasManagedModelHint = candidates.Any(candidate => !string.IsNullOrWhiteSpace(candidate.Item2));
        foreach (var candidate in candidates)
        {
            if (!string.IsNullOrWhiteSpace(candidate.Item2) &&
                !MatchesModel(executorType, model.Id, candidate.Item2, expectedModel))
            {
                throw new UserFriendlyException(
                    $"Model '{model.Name}' requires model '{expectedModel}', but '{candidate.Item1}' was '{candidate.Item2.Trim()}'.",
                    null,
                    null,
                    null,
                    LogLevel.Warning);
            }
        }

        // requestedModel is checked only when it looks like a managed identifier. For example,
        // "abc-1.0" must match the expected model, while "My Model" contains uppercase letters and
        // a space, so it is skipped.
        if (!hasManagedModelHint
            && IsLikelyManagedModelIdentifier(requestedModel)
            && !MatchesModel(executorType, model.Id, requestedModel, expectedModel))
        {
            throw new UserFriendlyException(
                $"Model '{model.Name}' requires model '{expectedModel}', but 'model' was '{requestedModel!.Trim()}'.",
                null,
                null,
                null,
                LogLevel.Warning);
        }
    }

    /// <summary>
    /// Returns false for a blank submission and true when there are no shared hints or when the
    /// submission equals one of them. Otherwise it returns true only if nothing is stored or the
    /// submission differs from the stored value. For example, with hints "a", submission "b" and
    /// stored "b", the result is false; with stored "c", the result is true.
    /// </summary>
    private static bool ShouldValidateSubmittedProviderModel(
        string? submittedProviderModel,
        string? configurationModelValue,
        string? providerModelValue,
        string? persistedProviderModelValue)
    {
        if (string.IsNullOrWhiteSpace(submittedProviderModel))
        {
            return false;
        }

        // Collapses hints that differ only in case, so "A" and "a" count as a single hint.
        var sharedModelHintCandidates = new[] { configurationModelValue, providerModelValue }
            .Where(value => !string.IsNullOrWhiteSpace(value))
            .Select(value => NormalizeCanonicalSecondaryModelValue(value) ?? value!.Trim())
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToList();
        if (sharedModelHintCandidates.Count == 0)
        {
            return true;
        }

        var normalizedSubmitted = NormalizeCanonicalSecondaryModelValue(submittedProviderModel) ?? submittedProviderModel.Trim();
        if (sharedModelHintCandidates.Contains(normalizedSubmitted, StringComparer.OrdinalIgnoreCase))
        {
            return true;
        }

        var normalizedPersisted = NormalizeCanonicalSecondaryModelValue(persistedProviderModelValue) ?? persistedProviderModelValue?.Trim();
        return string.IsNullOrWhiteSpace(normalizedPersisted)
               || !string.Equals(normalizedSubmitted, normalizedPersisted, StringComparison.OrdinalIgnoreCase);
    }

    private static bool IsLikelyManagedModelIdentifier(string? value)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return false;
        }

        // Every character after trimming must be a lowercase letter, a digit, or one of "-", ".",
        // "/" and "_". char.IsLower also accepts non-ASCII lowercase letters.
        return value.Trim().All(character => char.IsLower(character) || char.IsDigit(character) || character is '-' or '.' or '/' or '_');
    }
}
