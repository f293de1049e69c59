/*
 * Orleans-serialized description of one hero dungeon. It holds display text with per-key
 * translations, grouping and sort data, its member heroes, and optional prompt image styling.
 */
using Orleans;
using Orleans.Serialization;
using CalsaBex.Application.Contracts.Dto;

namespace CalsaBex.Orleans.State;

/// <summary>
/// The Id attributes number the serialized fields 0 to 17; an added field needs an unused number,
/// and existing numbers must stay the same so stored data still reads.
/// </summary>
[GenerateSerializer]
[Alias("PCode.Orleans.State.HeroDungeonEntryState")]
public class HeroDungeonEntryState
{
    /// <summary>
    /// Required text fields default to empty strings rather than null.
    /// </summary>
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
    public List<HeroDungeonMemberState> Members { get; set; } = [];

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
    /// Both translation dictionaries look up keys ignoring case, but only when the instance is
    /// created with this initializer.
    /// </summary>
    [Id(16)]
    public Dictionary<string, string> DisplayNames { get; set; } = new(StringComparer.OrdinalIgnoreCase);

    [Id(17)]
    public Dictionary<string, string> Descriptions { get; set; } = new(StringComparer.OrdinalIgnoreCase);
}
