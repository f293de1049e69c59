/*
 * Builds the editable model settings list from the model catalog grain, whose entries are grouped
 * by agent CLI id. Each entry is paired with its matching agent CLI, if any, and mapped to a
 * custom-source DTO.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CalsaBex.Application.Contracts;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.Orleans;
using Volo.Abp.Application.Services;

namespace CalsaBex.Application;

/// <summary>
/// Implements configurable hero services.
/// </summary>
public partial class HeroAppService : ApplicationService, IHeroAppService
{
    private async Task<List<HeroModelSettingDto>> LoadDynamicModelSettingsAsync(
        HeroSystemSettingsDto settings,
        List<HeroModelSettingDto>? omitLegacyManifestModels,
        IReadOnlyList<HeroAgentCliSettingDto> agentClis,
        CancellationToken cancellationToken)
    {
        var catalog = await _grainFactory.GetModelCatalogGrain(ResolveModelCatalogUserId())
            .GetCatalogAsync();
        // ToDictionary throws if two agent CLIs share an Id, ignoring case.
        var primaryById = agentClis.ToDictionary(item => item.Id, StringComparer.OrdinalIgnoreCase);
        // A null catalog or entry map yields an empty result.
        var entriesByAgentCliId = catalog?.EntriesByAgentCliId ?? new Dictionary<string, List<ModelCatalogEntryState>>(StringComparer.OrdinalIgnoreCase);
        // Groups with no matching agent CLI sort last, but the later sort on SortOrder, Name and
        // Id decides the final order, so group order only breaks full ties.
        var models = entriesByAgentCliId
            .OrderBy(pair => primaryById.TryGetValue(pair.Key, out var controlPlaneAgentCli) ? controlPlaneAgentCli.SortOrder : int.MaxValue)
            .SelectMany(pair =>
            {
                // For an unknown CLI id, primary stays null.
                primaryById.TryGetValue(pair.Key, out var primary);
                // A null entry list counts as empty.
                return (pair.Value ?? new List<ModelCatalogEntryState>()).Select(entry => ToModelDto(
                    entry.Id,
                    entry,
                    primary,
                    CustomModelSource,
                    isEditable: true,
                    sourceTemplateId: entry.Id));
            })
            .OrderBy(item => item.SortOrder)
            .ThenBy(item => item.Name, StringComparer.OrdinalIgnoreCase)
            .ThenBy(item => item.Id, StringComparer.OrdinalIgnoreCase)
            .ToList();

        return models;
    }
}
