using CalsaBex.Application.Contracts.Dto;

namespace CalsaBex.Application;

/// <summary>
/// Projects a live Magpie model catalog into the read-only system-default models of one AgentCLI,
/// in the same form as the OpenCode catalog projection: the model pinned to its catalog id.
/// </summary>
internal static class MagpieHeroModelProjection
{
    public const string SystemSourceLabel = "hero.catalogCopy.sources.magpie";
    public const string SystemSource = "system-default";

    /// <summary>
    /// Empty unless the catalog came from Magpie and is ready to launch; only listed entries
    /// with an id are projected, sorted after the configured defaults in catalog order.
    /// </summary>
    public static List<HeroModelSettingDto> ToModels(HeroAgentCliSettingDto primary, MagpieModelCatalogDto catalog)
    {
        ArgumentNullException.ThrowIfNull(primary);
        ArgumentNullException.ThrowIfNull(catalog);
        if (!catalog.ReadyToLaunch || !string.Equals(catalog.CatalogSource, "magpie", StringComparison.Ordinal))
        {
            return [];
        }

        return catalog.Entries
            .Where(entry => entry.Listed && !string.IsNullOrWhiteSpace(entry.Id))
            .Select((entry, index) => new HeroModelSettingDto
            {
                Id = entry.Id.Trim(),
                Name = string.IsNullOrWhiteSpace(entry.DisplayName) ? entry.Id.Trim() : entry.DisplayName.Trim(),
                Family = primary.Family,
                AgentCliId = primary.Id,
                AgentCliFamily = primary.Family,
                SourceLabel = SystemSourceLabel,
                IsReadOnly = true,
                IsEditable = false,
                Source = SystemSource,
                SourceTemplateId = entry.Id.Trim(),
                CompatiblePrimaryFamilies = [primary.Family],
                SortOrder = 1000 + index,
                DefaultParameters = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
                {
                    ["model"] = entry.Id.Trim()
                },
                FieldConstraints =
                [
                    new HeroModelFieldConstraintDto
                    {
                        Key = "model",
                        IsRequired = true,
                        IsReadOnly = true
                    }
                ],
                MagpieCapabilities = entry
            })
            .ToList();
    }
}
