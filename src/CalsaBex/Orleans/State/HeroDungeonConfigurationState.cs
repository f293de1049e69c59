/*
 * Orleans-serialized configuration for hero dungeons: entries keyed by string, the system default
 * hero with its version counter, and optional team and UI scene settings.
 */
using Orleans;
using Orleans.Serialization;
using CalsaBex.Models;

namespace CalsaBex.Orleans.State;

[GenerateSerializer]
[Alias("PCode.Orleans.State.HeroDungeonConfigurationState")]
public class HeroDungeonConfigurationState
{
    /// <summary>
    /// Ordinal comparer: keys that differ only in case are separate entries.
    /// </summary>
    [Id(0)]
    public Dictionary<string, HeroDungeonEntryState> Entries { get; set; } = new(StringComparer.Ordinal);

    [Id(1)]
    public string? SystemDefaultHeroId { get; set; }

    [Id(2)]
    public HeroDungeonMemberState? SystemDefaultHero { get; set; }

    [Id(3)]
    public List<HeroDungeonMemberState> SystemDefaultHeroes { get; set; } = [];

    [Id(4)]
    public int SystemDefaultHeroVersion { get; set; }

    [Id(5)]
    public HeroSpecialEmergencyTeamState? SpecialEmergencyTeam { get; set; }

    [Id(6)]
    public UiMasterSceneSettingsState? UiMasterSceneSettings { get; set; }
}
