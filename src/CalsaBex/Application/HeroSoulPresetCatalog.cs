using CalsaBex.Application.Contracts.Dto;

namespace CalsaBex.Application;

/// <summary>
/// The SOUL presets offered in the hero settings. Each preset is named by its localisation keys
/// (hero.soulPresets.{id}.label / .summary); the first commit ships no preset definitions, so the
/// table is empty and SOULs come from the SOUL marketplace catalog.
/// </summary>
internal static class HeroSoulPresetCatalog
{
    private static readonly IReadOnlyList<(string Id, string? Soul)> Presets = [];

    public static List<HeroSoulPresetDto> CreateDtoList()
    {
        return Presets
            .Select((preset, index) => new HeroSoulPresetDto
            {
                Id = preset.Id,
                LabelKey = $"hero.soulPresets.{preset.Id}.label",
                SummaryKey = $"hero.soulPresets.{preset.Id}.summary",
                Soul = preset.Soul,
                SortOrder = index
            })
            .ToList();
    }
}
