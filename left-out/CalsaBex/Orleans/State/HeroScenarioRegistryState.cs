/*
 * Defines Orleans-serializable state for a hero scenario registry: a scenario entry with display
 * text, ordering, version, member list, prompt styling and per-key name and description maps, plus
 * a favorites snapshot mapping scenario keys to hero id lists with a fallback list. Each [Id]
 * number fixes a property's serialized slot, so renumbering or reusing one breaks reading
 * previously stored state.
 */
using Orleans;
using Orleans.Serialization;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.Orleans.State;

namespace CalsaBex.Orleans.State;

/// <summary>
///     Persisted scenario registry state for multi-hero runtime scenarios.
/// </summary>
[GenerateSerializer]
public class HeroScenarioEntryState
{
    /// <summary>
    /// Starts as an empty string, never null, on new instances.
    /// </summary>
    [Id(0)] public string ScriptKey { get; set; } = string.Empty;

    [Id(1)] public string DisplayName { get; set; } = string.Empty;

    [Id(2)] public string Description { get; set; } = string.Empty;

    [Id(3)] public string? GroupKey { get; set; }

    [Id(4)] public int SortOrder { get; set; }

    [Id(5)] public int Version { get; set; }

    [Id(6)] public List<HeroScenarioMemberState> Members { get; set; } = new();

    [Id(7)] public string? Icon { get; set; }

    [Id(8)] public string? PromptStageStyleKey { get; set; }

    [Id(9)] public string? PromptStageStyleLabel { get; set; }

    [Id(10)] public string? PromptArtStyle { get; set; }

    [Id(11)] public string? PromptDisplayMode { get; set; }

    [Id(12)] public PromptImageSummaryDto? PromptImageSummary { get; set; }

    [Id(13)] public string? DisplayNameKey { get; set; }

    [Id(14)] public string? DescriptionKey { get; set; }

    [Id(15)] public int? SceneBackgroundImageSlot { get; set; }

    /// <summary>
    /// Unlike Members, these maps default to null, so readers must check for null before looking up
    /// a key.
    /// </summary>
    [Id(16)] public Dictionary<string, string>? DisplayNames { get; set; }

    [Id(17)] public Dictionary<string, string>? Descriptions { get; set; }
}

[GenerateSerializer]
public sealed class HeroScenarioFavoriteSnapshotState
{
    [Id(0)] public int SchemaVersion { get; set; }

    /// <summary>
    /// Keys use ordinal comparison here, so "Intro" and "intro" are two separate entries.
    /// </summary>
    [Id(1)] public Dictionary<string, List<string>> ScenarioHeroIdsByKey { get; set; } = new(StringComparer.Ordinal);

    [Id(2)] public List<string> FallbackHeroIds { get; set; } = new();
}
