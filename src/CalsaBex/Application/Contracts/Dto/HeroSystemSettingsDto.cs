/*
 * Bundles the hero system settings: five setting and preset lists, two model catalog statuses and
 * a compatibility matrix.
 */
using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class HeroSystemSettingsDto
{
    [Id(0)] public List<HeroModelSettingDto> Models { get; set; } = [];
    [Id(1)] public List<HeroModelBranchDto> ModelBranches { get; set; } = [];
    [Id(2)] public List<HeroAgentCliSettingDto> AgentClis { get; set; } = [];
    [Id(3)] public List<HeroTraitPresetDto> TraitPresets { get; set; } = [];
    [Id(4)] public List<HeroSoulPresetDto> SoulPresets { get; set; } = [];
    /// <summary>
    /// Null until assigned, since it has no initializer, like OpenCodeModelCatalog below.
    /// </summary>
    [Id(5)] public ModelCatalogStatusDto ModelCatalog { get; set; }
    [Id(6)] public OpenCodeModelCatalogStatusDto OpenCodeModelCatalog { get; set; }
    /// <summary>
    /// Created without a comparer, so keys are matched ordinally and case-sensitively.
    /// </summary>
    [Id(7)] public Dictionary<string, List<string>> CompatibilityMatrix { get; set; } = new();
}
