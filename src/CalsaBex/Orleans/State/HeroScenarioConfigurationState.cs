/*
 * Serializable Orleans state for hero scenarios. It holds scenario entries with display text,
 * prompt styling and member heroes, and the system default hero in single, list and versioned
 * form. It also holds a special emergency team, the UI master scene's captain and support heroes,
 * and saved favorites. Each favorite snapshots hero id lists per scenario key, plus fallback ids.
 * Members are matched by their Id value during serialization, not by declaration order, so
 * changing an Id stops stored state from reading back into that member.
 */
using System;
using System.Collections.Generic;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.Models;
using Orleans;

namespace CalsaBex.Orleans.State;

[GenerateSerializer]
[Alias("PCode.Orleans.State.HeroScenarioConfigurationState")]
public class HeroScenarioConfigurationState
{
    /// <summary>
    /// Keys compare ordinally, so keys that differ only in case are separate scenario entries.
    /// </summary>
    [Id(0)]
    public Dictionary<string, HeroScenarioEntryState> Entries { get; set; } =
        new(StringComparer.Ordinal);

    [Id(1)]
    public string? SystemDefaultHeroId { get; set; }

    [Id(2)]
    public HeroScenarioMemberState? SystemDefaultHero { get; set; }

    /// <summary>
    /// Starts empty, and SystemDefaultHero starts null, so new state has no default hero until one
    /// is assigned.
    /// </summary>
    [Id(3)]
    public List<HeroScenarioMemberState> SystemDefaultHeroes { get; set; } = [];

    [Id(4)]
    public int SystemDefaultHeroVersion { get; set; }

    [Id(5)]
    public HeroSpecialEmergencyTeamState? SpecialEmergencyTeam { get; set; }

    [Id(6)]
    public UiMasterSceneSettingsState? UiMasterSceneSettings { get; set; }

    [Id(7)]
    public Dictionary<string, HeroScenarioFavoriteState> FavoritesById { get; set; } =
        new(StringComparer.Ordinal);
}

[GenerateSerializer]
[Alias("PCode.Orleans.State.HeroScenarioFavoriteState")]
public sealed class HeroScenarioFavoriteState
{
    [Id(0)]
    public string Id { get; set; } = string.Empty;

    [Id(1)]
    public string Name { get; set; } = string.Empty;

    [Id(2)]
    public int Version { get; set; }

    [Id(3)]
    public DateTime CreatedAt { get; set; }

    [Id(4)]
    public DateTime UpdatedAt { get; set; }

    [Id(5)]
    public HeroScenarioFavoriteSnapshotState Snapshot { get; set; } = new();
}

[GenerateSerializer]
[Alias("PCode.Orleans.State.HeroScenarioFavoriteSnapshotState")]
public sealed class HeroScenarioFavoriteSnapshotState
{
    /// <summary>
    /// Newly created snapshots start at schema version 1.
    /// </summary>
    [Id(0)]
    public int SchemaVersion { get; set; } = 1;

    [Id(1)]
    public Dictionary<string, List<string>> ScenarioHeroIdsByKey { get; set; } =
        new(StringComparer.Ordinal);

    [Id(2)]
    public List<string> FallbackHeroIds { get; set; } = [];
}

[GenerateSerializer]
[Alias("PCode.Orleans.State.HeroScenarioEntryState")]
public class HeroScenarioEntryState
{
    [Id(0)]
    public string ScriptKey { get; set; } = string.Empty;

    [Id(1)]
    public string DisplayName { get; set; } = string.Empty;

    [Id(2)]
    public string? Description { get; set; }

    [Id(3)]
    public string GroupKey { get; set; } = string.Empty;

    [Id(4)]
    public int SortOrder { get; set; }

    [Id(5)]
    public int Version { get; set; }

    [Id(6)]
    public List<HeroScenarioMemberState> Members { get; set; } = new();

    [Id(7)]
    public string? Icon { get; set; }

    [Id(8)]
    public string? PromptStageStyleKey { get; set; }

    [Id(9)]
    public string? PromptStageStyleLabel { get; set; }

    [Id(10)]
    public string? PromptArtStyle { get; set; }

    [Id(11)]
    public string? PromptDisplayMode { get; set; }

    [Id(12)]
    public PromptImageSummaryDto? PromptImageSummary { get; set; }

    [Id(13)]
    public string? DisplayNameKey { get; set; }

    [Id(14)]
    public string? DescriptionKey { get; set; }

    [Id(15)]
    public int? SceneBackgroundImageSlot { get; set; }

    /// <summary>
    /// Keys compare case-insensitively, so keys that differ only in case share one text.
    /// Descriptions below behaves the same way.
    /// </summary>
    [Id(16)]
    public Dictionary<string, string> DisplayNames { get; set; } =
        new(StringComparer.OrdinalIgnoreCase);

    [Id(17)]
    public Dictionary<string, string> Descriptions { get; set; } =
        new(StringComparer.OrdinalIgnoreCase);
}

[GenerateSerializer]
[Alias("PCode.Orleans.State.HeroScenarioMemberState")]
public class HeroScenarioMemberState
{
    /// <summary>
    /// Hero ids are Guid here but plain strings in SystemDefaultHeroId, CaptainHeroId,
    /// SupportHeroIds and the favorite snapshot lists, so comparing the two needs a conversion.
    /// </summary>
    [Id(0)]
    public Guid HeroId { get; set; }

    [Id(1)]
    public string Name { get; set; } = string.Empty;

    [Id(2)]
    public string? Icon { get; set; }

    [Id(3)]
    public string? Description { get; set; }

    [Id(4)]
    public AIProviderType ExecutorType { get; set; }

    [Id(5)]
    public bool IsEnabled { get; set; }

    /// <summary>
    /// IsEnabled and IsMissing are independent flags, and both default to false.
    /// </summary>
    [Id(6)]
    public bool IsMissing { get; set; }

    [Id(7)]
    public string? HeroKey { get; set; }
}

[GenerateSerializer]
[Alias("PCode.Orleans.State.HeroSpecialEmergencyTeamState")]
public class HeroSpecialEmergencyTeamState
{
    [Id(0)]
    public List<HeroScenarioMemberState> Members { get; set; } = [];

    /// <summary>
    /// Ids jump from 0 to 3 here, so any new member needs an Id value that this class does not
    /// already use.
    /// </summary>
    [Id(3)]
    public int Version { get; set; }

    [Id(4)]
    public bool LegacyMigrated { get; set; }

    [Id(5)]
    public string? LegacySystemDefaultHeroId { get; set; }
}

[GenerateSerializer]
[Alias("PCode.Orleans.State.UiMasterSceneSettingsState")]
public class UiMasterSceneSettingsState
{
    [Id(0)]
    public string SceneKey { get; set; } = string.Empty;

    [Id(1)]
    public string? CaptainHeroId { get; set; }

    /// <summary>
    /// New state starts with no captain and an empty support list.
    /// </summary>
    [Id(2)]
    public List<string> SupportHeroIds { get; set; } = [];

    [Id(3)]
    public int Version { get; set; }
}
