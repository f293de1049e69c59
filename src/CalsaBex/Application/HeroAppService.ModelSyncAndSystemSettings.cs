/*
 * Synchronises a custom model's current template into the heroes that use it, deletes catalog
 * models, and builds the merged hero system settings that both operations read.
 * BuildHeroSystemSettingsAsync combines configured agent CLIs, the published model catalog, the
 * OpenCode catalog, live Magpie catalogs and dynamic custom models. It sorts the result, groups it
 * into one branch per CLI and derives a compatibility matrix. SyncModelAsync accepts a sync token
 * only when its fingerprint matches the template in those settings, then rewrites and saves each
 * eligible hero one at a time. DeleteModelAsync checks the mutation against a model catalog grain
 * snapshot and the default entries, deletes through the same grain, and returns rebuilt settings.
 */
using System.Text.Json;
using TallaTia.Libs.Imaging;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Orleans;
using Microsoft.Extensions.Configuration;
using CalsaBex.Application.Contracts;
using CalsaBex.Application.Contracts.Configuration;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.Application.Services;
using CalsaBex.DomainServices;
using CalsaBex.Dlc;
using CalsaBex.Orleans;
using CalsaBex.Models;
using Volo.Abp;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.ObjectMapping;

namespace CalsaBex.Application;

/// <summary>
/// Hero应用服务
/// 继承自ApplicationService并实现IHeroAppService接口，提供Hero相关的业务逻辑
/// </summary>
public partial class HeroAppService : ApplicationService, IHeroAppService
{
    /// <summary>
    /// Builds its result by sorting every candidate hero into the updated, skipped or failed list.
    /// Heroes are saved one by one, so the returned counts describe a partial outcome rather than
    /// an all-or-nothing update.
    /// </summary>
    public async Task<SyncHeroModelResultDto> SyncModelAsync(string modelId, SyncHeroModelDto input, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(input);

        if (string.IsNullOrWhiteSpace(modelId))
        {
            throw new UserFriendlyException("Model id is required.");
        }

        if (string.IsNullOrWhiteSpace(input.AgentCliId))
        {
            throw new UserFriendlyException("AgentCLI id is required.");
        }

        if (string.IsNullOrWhiteSpace(input.SyncToken))
        {
            throw new UserFriendlyException("Sync token is required.");
        }

        // Everything after this point uses the trimmed id, both for the case-insensitive template
        // lookup and in the response.
        var normalizedModelId = modelId.Trim();
        var settings = await BuildHeroSystemSettingsAsync(cancellationToken);
        // Later comparisons use primary.Id from the settings rather than the caller's raw
        // AgentCliId string.
        var primary = GetRequiredAgentCli(settings, input.AgentCliId);
        // Only entries with Source equal to CustomModelSource can match, so any other entry with
        // the same id produces the unknown-model error below.
        var currentTemplate = settings.Models.FirstOrDefault(item =>
            string.Equals(item.Id, normalizedModelId, StringComparison.OrdinalIgnoreCase) &&
            string.Equals(item.AgentCliId, primary.Id, StringComparison.OrdinalIgnoreCase) &&
            string.Equals(item.Source, CustomModelSource, StringComparison.OrdinalIgnoreCase));
        if (currentTemplate is null)
        {
            throw new UserFriendlyException($"Unknown model id '{normalizedModelId}'.");
        }

        // The token carries two fingerprints. The previous one selects heroes still on the older
        // template, and the expected one must equal the template's current fingerprint. A token
        // issued before a later edit therefore fails this ordinal check.
        var (previousFingerprint, expectedFingerprint) = ParseModelSyncToken(input.SyncToken);
        var actualFingerprint = BuildModelFingerprint(currentTemplate);
        if (!string.Equals(expectedFingerprint, actualFingerprint, StringComparison.Ordinal))
        {
            Logger.LogWarning(
                "Rejected stale model sync token for {ModelId} under {AgentCliId}. Expected {ExpectedFingerprint}, actual {ActualFingerprint}.",
                normalizedModelId,
                primary.Id,
                expectedFingerprint,
                actualFingerprint);
            throw new UserFriendlyException("Model sync token is stale. Save the model again before syncing heroes.");
        }

        // Loads all heroes; filtering by CLI, model id and previous fingerprint happens in memory
        // in DetectModelSyncCandidates.
        var heroes = await _heroRepository.GetListAsync();
        var candidates = DetectModelSyncCandidates(heroes, primary.Id, normalizedModelId, previousFingerprint);
        var updatedHeroIds = new List<string>();
        var skippedHeroIds = new List<string>();
        var failedHeroIds = new List<string>();

        foreach (var candidate in candidates)
        {
            // Cancellation is checked between heroes. Heroes saved earlier stay saved, and the
            // method throws instead of returning a partial result.
            cancellationToken.ThrowIfCancellationRequested();

            // Non-syncable candidates count as skipped, not failed, so they never trigger
            // ErrorMessage.
            if (!candidate.IsSyncable)
            {
                skippedHeroIds.Add(candidate.Hero.Id.ToString());
                continue;
            }

            try
            {
                // Starts from a fresh HeroEquipmentDto so alignment builds the model section from
                // currentTemplate rather than editing the hero's old model values.
                candidate.Configuration.Model = new HeroEquipmentDto();
                AlignConfigurationToAgentCliContract(candidate.Hero.ExecutorType, candidate.Configuration, primary, currentTemplate);
                // Only the model equipment id changes; the CLI and style equipment ids are passed
                // back unchanged.
                candidate.Hero.UpdateEquipment(
                    candidate.Hero.CliEquipmentId,
                    currentTemplate.Id,
                    candidate.Hero.StyleEquipmentId);
                // Icon and description are kept. The displayed model is recomputed from the
                // aligned configuration, with the hero's old model and the template id as further
                // inputs.
                candidate.Hero.UpdatePresentation(
                    candidate.Hero.Icon,
                    candidate.Hero.Description,
                    ResolveHeroModel(
                        candidate.Configuration,
                        candidate.Hero.Model,
                        candidate.Hero.ExecutorType,
                        currentTemplate.Id));
                // Serialised after alignment so the stored configuration matches the equipment and
                // presentation just set.
                candidate.Hero.UpdateConfiguration(SerializeConfiguration(candidate.Configuration));

                // autoSave commits this hero immediately; a failure on a later hero does not roll
                // this one back.
                await _heroRepository.UpdateAsync(candidate.Hero, autoSave: true);
                updatedHeroIds.Add(candidate.Hero.Id.ToString());

                // A failed summary refresh is only logged. The hero has already been saved and
                // listed as updated, so it is not also counted as failed.
                try
                {
                    await SyncHeroScenarioSummaryAsync(candidate.Hero);
                }
                catch (Exception summaryException)
                {
                    Logger.LogWarning(
                        summaryException,
                        "Model sync updated hero {HeroId} but failed to refresh dependent scenario summary.",
                        candidate.Hero.Id);
                }
            }
            catch (Exception exception)
            {
                // Any exception up to and including the save lands here; the hero is marked failed
                // and the loop moves on to the next candidate.
                failedHeroIds.Add(candidate.Hero.Id.ToString());
                Logger.LogWarning(exception, "Failed to sync model {ModelId} for hero {HeroId}.", normalizedModelId, candidate.Hero.Id);
            }
        }

        // ErrorMessage is null unless something failed; for example, two failures give "Failed to
        // sync 2 hero(s).", however many heroes were skipped.
        var response = new SyncHeroModelResultDto
        {
            ModelId = normalizedModelId,
            AgentCliId = primary.Id,
            UpdatedHeroCount = updatedHeroIds.Count,
            SkippedHeroCount = skippedHeroIds.Count,
            FailedHeroCount = failedHeroIds.Count,
            UpdatedHeroIds = updatedHeroIds,
            SkippedHeroIds = skippedHeroIds,
            FailedHeroIds = failedHeroIds,
            ErrorMessage = failedHeroIds.Count == 0 ? null : $"Failed to sync {failedHeroIds.Count} hero(s)."
        };

        Logger.LogInformation(
            "Model sync executed for {ModelId} under {AgentCliId}. Updated={UpdatedHeroCount}, Skipped={SkippedHeroCount}, Failed={FailedHeroCount}, UpdatedHeroIds={UpdatedHeroIds}, SkippedHeroIds={SkippedHeroIds}, FailedHeroIds={FailedHeroIds}, UserId={UserId}.",
            normalizedModelId,
            primary.Id,
            response.UpdatedHeroCount,
            response.SkippedHeroCount,
            response.FailedHeroCount,
            response.UpdatedHeroIds,
            response.SkippedHeroIds,
            response.FailedHeroIds,
            CurrentUser.Id);

        return response;
    }

    /// <summary>
    /// Returns the full rebuilt settings rather than a flag, so the caller receives the catalog as
    /// it stands after the deletion.
    /// </summary>
    public async Task<HeroSystemSettingsDto> DeleteModelAsync(string modelId, string agentCliId, CancellationToken cancellationToken = default)
    {
        if (string.IsNullOrWhiteSpace(modelId))
        {
            throw new UserFriendlyException("Model id is required.");
        }

        if (string.IsNullOrWhiteSpace(agentCliId))
        {
            throw new UserFriendlyException("AgentCLI id is required.");
        }

        // The merged settings are built here only to supply the default entries for the check
        // below.
        var currentSettings = await BuildHeroSystemSettingsAsync(cancellationToken);
        // Default models are passed to the check so a default entry cannot be deleted: the check
        // refuses every system default.
        var defaultCatalog = currentSettings.Models
            .Where(item => string.Equals(item.Source, DefaultModelSource, StringComparison.OrdinalIgnoreCase))
            .ToList();

        // The snapshot is read from the same grain that performs the delete, keyed by the id from
        // ResolveModelCatalogUserId.
        var grain = _grainFactory.GetModelCatalogGrain(ResolveModelCatalogUserId());
        var snapshot = await grain.GetCatalogAsync();
        EnsureModelMutationAllowed(modelId, agentCliId, snapshot, defaultCatalog, isCreate: false);

        await grain.DeleteAsync(modelId.Trim(), agentCliId.Trim());

        // A second full build runs so the returned models and branches no longer include the
        // deleted entry.
        return await BuildHeroSystemSettingsAsync(cancellationToken);
    }

    /// <summary>
    /// Order matters here. Magpie projections must replace CLI defaults before preference ranks are
    /// applied, and the branches and compatibility matrix are derived last from the finished Models
    /// list.
    /// </summary>
    private async Task<HeroSystemSettingsDto> BuildHeroSystemSettingsAsync(CancellationToken cancellationToken = default)
    {
        var configuredSettings = await GetConfiguredAgentClisAsync(cancellationToken);
        var catalogSnapshot = _modelCatalogProvider.GetSnapshot();
        var agentClis = await BuildAgentCliSettingsAsync(configuredSettings, cancellationToken);
        var openCodeCatalogSnapshot = await _grainFactory.GetSystemConfigurationGrain().GetOpenCodeModelCatalogAsync();
        var configuredDefaultModels = await BuildSystemDefaultModelSettingsAsync(catalogSnapshot, agentClis, openCodeCatalogSnapshot);
        var customModels = await LoadDynamicModelSettingsAsync(null!, null, agentClis, cancellationToken);
        var magpieCatalogs = new Dictionary<string, MagpieModelCatalogDto>(StringComparer.OrdinalIgnoreCase);
        var magpieModels = new List<HeroModelSettingDto>();
        // Live Magpie catalogs are fetched once and shared by every CLI in the loop.
        var liveMagpieCatalogs = await _magpieAgentModelCatalogService.GetCatalogsAsync(cancellationToken);

        foreach (var primary in agentClis)
        {
            // Takes the first supported Magpie executor whose provider type matches this CLI. A
            // CLI with no match keeps its configured defaults and gets no Magpie catalog entry.
            var magpieExecutorId = MagpieAgentMapping.SupportedExecutorIds.FirstOrDefault(id =>
                MagpieAgentMapping.Resolve(id).Identity?.ProviderType == primary.ProviderType);
            if (magpieExecutorId is null)
            {
                continue;
            }

            var magpieCatalog = liveMagpieCatalogs[magpieExecutorId];
            // Recorded even when the projection below is empty, so the branch's catalog-source
            // check can still see this catalog.
            magpieCatalogs[primary.Id] = magpieCatalog;
            var projectedModels = MagpieHeroModelProjection.ToModels(primary, magpieCatalog);
            if (projectedModels.Count == 0)
            {
                continue;
            }

            // When Magpie projects at least one model, that CLI's configured defaults are dropped
            // entirely. A CLI with 3 published defaults and 5 projected models ends up with only
            // the 5.
            configuredDefaultModels.RemoveAll(item =>
                string.Equals(item.AgentCliId, primary.Id, StringComparison.OrdinalIgnoreCase));
            magpieModels.AddRange(projectedModels);
        }

        // Runs after the removals, so only defaults that survived the Magpie replacement receive
        // ranks.
        ApplyPreferenceRanks(agentClis, configuredDefaultModels);

        // Ordering is by SortOrder, then name, then id, ignoring case, so entries with equal order
        // and name still sort the same way every time.
        var models = configuredDefaultModels
            .Concat(magpieModels)
            .Concat(customModels)
            .OrderBy(item => item.SortOrder)
            .ThenBy(item => item.Name, StringComparer.OrdinalIgnoreCase)
            .ThenBy(item => item.Id, StringComparer.OrdinalIgnoreCase)
            .ToList();

        var response = new HeroSystemSettingsDto
        {
            AgentClis = agentClis,
            Models = models,
            TraitPresets = new List<HeroTraitPresetDto>(),
            SoulPresets = HeroSoulPresetCatalog.CreateDtoList(),
            ModelCatalog = ToModelCatalogStatusDto(catalogSnapshot),
            OpenCodeModelCatalog = OpenCodeModelCatalogProjection.ToStatusDto(openCodeCatalogSnapshot)
        };

        // Branches follow the CLI order. Within each branch, system defaults are ordered by
        // PreferenceRank, with unranked items last through int.MaxValue.
        response.ModelBranches = agentClis
            .OrderBy(item => item.SortOrder)
            .ThenBy(item => item.Name, StringComparer.OrdinalIgnoreCase)
            .Select(primary =>
            {
                // A branch reports "magpie" only if a catalog was recorded for this CLI, its
                // source is "magpie" and it is ready to launch; in every other case it reports
                // DefaultModelSource.
                var hasReadyMagpieModels = magpieCatalogs.TryGetValue(primary.Id, out var magpieCatalog) &&
                                           magpieCatalog.CatalogSource == "magpie" &&
                                           magpieCatalog.ReadyToLaunch;

                return new HeroModelBranchDto
                {
                    AgentCliId = primary.Id,
                    AgentCliName = primary.Name,
                    AgentCliFamily = primary.Family,
                    SystemDefaultItems = response.Models
                        .Where(item =>
                            string.Equals(item.AgentCliId, primary.Id, StringComparison.OrdinalIgnoreCase) &&
                            string.Equals(item.Source, DefaultModelSource, StringComparison.OrdinalIgnoreCase))
                        .OrderBy(item => item.PreferenceRank ?? int.MaxValue)
                        .ToList(),
                    CustomItems = response.Models
                        .Where(item =>
                            string.Equals(item.AgentCliId, primary.Id, StringComparison.OrdinalIgnoreCase) &&
                            string.Equals(item.Source, CustomModelSource, StringComparison.OrdinalIgnoreCase))
                        .ToList(),
                    ModelCatalogSource = hasReadyMagpieModels
                        ? "magpie"
                        : DefaultModelSource
                };
            })
            .ToList();

        // Must come last because the matrix is computed from the completed response, including
        // Models and ModelBranches.
        response.CompatibilityMatrix = BuildCompatibilityMatrix(response);
        return response;
    }

    /// <summary>
    /// Combines published catalog items expanded per CLI with synced OpenCode models, using the
    /// same three-key ordering. The result is a mutable list because the caller removes entries
    /// from it.
    /// </summary>
    private async Task<List<HeroModelSettingDto>> BuildSystemDefaultModelSettingsAsync(
        ModelCatalogRuntimeSnapshot catalogSnapshot,
        IReadOnlyList<HeroAgentCliSettingDto> agentClis,
        OpenCodeModelCatalogSnapshot openCodeCatalogSnapshot)
    {
        var publishedDefaults = ExpandDefaultModels(catalogSnapshot.Items, agentClis);
        var syncedOpenCodeDefaults = await BuildSyncedOpenCodeModelSettingsAsync(agentClis, openCodeCatalogSnapshot);

        return publishedDefaults
            .Concat(syncedOpenCodeDefaults)
            .OrderBy(item => item.SortOrder)
            .ThenBy(item => item.Name, StringComparer.OrdinalIgnoreCase)
            .ThenBy(item => item.Id, StringComparer.OrdinalIgnoreCase)
            .ToList();
    }

    /// <summary>
    /// Copies into a new case-insensitive dictionary so removing Junie credential parameters never
    /// changes the configured defaults; other provider types keep every key.
    /// </summary>
    private static Dictionary<string, string> ClonePublishedPrimaryDefaults(
        AIProviderType providerType,
        IReadOnlyDictionary<string, string> defaultParameters)
    {
        var clone = new Dictionary<string, string>(defaultParameters, StringComparer.OrdinalIgnoreCase);
        if (providerType == AIProviderType.JunieCli)
        {
            RemoveJunieCredentialParameters(clone);
        }

        return clone;
    }

    /// <summary>
    /// Maps configuration entries to DTOs in a fixed order. IsEnabled comes from DefaultEnabled,
    /// and CustomIcon stays null when no icon is registered under the entry's Id.
    /// </summary>
    private static List<HeroAgentCliSettingDto> BuildConfiguredAgentCliSettings(
        IReadOnlyList<HeroAgentCliSettingConfiguration> settings,
        IReadOnlyDictionary<string, AgentCliIconDto> customIcons)
    {
        return settings
            .OrderBy(item => item.SortOrder)
            .ThenBy(item => item.Name, StringComparer.OrdinalIgnoreCase)
            .ThenBy(item => item.Id, StringComparer.OrdinalIgnoreCase)
            .Select(item => new HeroAgentCliSettingDto
            {
                Id = item.Id,
                Name = item.Name,
                Family = item.Family,
                Icon = item.Icon,
                SourceLabel = item.SourceLabel,
                ProviderType = item.ProviderType,
                SortOrder = item.SortOrder,
                DefaultParameters = ClonePublishedPrimaryDefaults(item.ProviderType, item.DefaultParameters),
                IsEnabled = item.DefaultEnabled,
                IsBeta = item.IsBeta,
                SupportedFeatures = item.Features.ToList(),
                BuiltInSkillsReasonCode = item.BuiltInSkillsReasonCode,
                CustomIcon = customIcons.TryGetValue(item.Id, out var customIcon) ? customIcon : null
            })
            .ToList();
    }

    /// <summary>
    /// Copies status fields only; the catalog items are not included.
    /// </summary>
    private static ModelCatalogStatusDto ToModelCatalogStatusDto(ModelCatalogRuntimeSnapshot snapshot)
    {
        return new ModelCatalogStatusDto
        {
            Source = snapshot.Source,
            Version = snapshot.Version,
            PublishedAt = snapshot.PublishedAt,
            LoadedAt = snapshot.LoadedAt,
            IsStale = snapshot.IsStale,
            LastError = snapshot.LastError
        };
    }
}
