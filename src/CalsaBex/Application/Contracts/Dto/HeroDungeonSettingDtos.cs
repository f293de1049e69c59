/*
 * Holds plain data shapes for dungeon settings, secondary profession catalogs and branches, sync
 * impact previews, roster saves, hero history and an RSS feed, with no logic of their own. Only
 * the first class carries Orleans serialization attributes; the rest are plain property bags.
 * Types nest: a branch groups system-default and custom setting items, each setting lists its
 * field constraints, and a history snapshot wraps history items. Non-nullable strings and all
 * collections start empty, so a fresh instance shows no nulls there.
 */
using System;
using Orleans;
using System.ComponentModel.DataAnnotations;
using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.Dto;

/// <summary>
/// Orleans identifies this type on the wire by the Alias string and each property by its Id number,
/// so renaming the class is harmless, but changing the alias or any Id breaks reading data
/// serialized under the old values.
/// </summary>
[GenerateSerializer]
[Alias("PCode.Application.Contracts.Dto.ProposalOptimizationDungeonSettingsDto")]
public sealed class ProposalOptimizationDungeonSettingsDto
{
    [Id(0)]
    public string? ScriptKey { get; set; }

    [Id(1)]
    public string? SelectedHeroId { get; set; }

    [Id(2)]
    public string? CaptainHeroId { get; set; }

    [Id(3)]
    public string? RosterId { get; set; }

    /// <summary>
    /// Keys compare case-insensitively, so "Key" and "key" address one entry; assigning a new
    /// dictionary replaces this comparer with whatever comparer that dictionary uses.
    /// </summary>
    [Id(4)]
    public Dictionary<string, string> ExtensionFields { get; set; } = new(System.StringComparer.OrdinalIgnoreCase);

    [Id(5)]
    public string? StageKey { get; set; }

    [Id(6)]
    public string? SelectionSource { get; set; }
}

public class SecondaryProfessionCatalogStatusDto
{
    /// <summary>
    /// Source starts as "fallback" and Version as empty, so an instance nobody has filled in reads
    /// as fallback with no version.
    /// </summary>
    public string Source { get; set; } = "fallback";
    public string Version { get; set; } = string.Empty;
    public DateTimeOffset? PublishedAt { get; set; }
    public DateTimeOffset LoadedAt { get; set; }
    public bool IsStale { get; set; }
    public string? LastError { get; set; }
}

public class HeroSecondaryProfessionSettingDto
{
    public string Id { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string Family { get; set; } = string.Empty;
    public string PrimaryProfessionId { get; set; } = string.Empty;
    public string PrimaryProfessionFamily { get; set; } = string.Empty;
    public string? Summary { get; set; }
    public string? Icon { get; set; }
    public int SortOrder { get; set; }
    public string SourceLabel { get; set; } = string.Empty;
    /// <summary>
    /// Defaults to true while IsEditable defaults to false; the two flags are independent
    /// properties, so setting one never changes the other.
    /// </summary>
    public bool IsReadOnly { get; set; } = true;
    public bool SupportsImage { get; set; }
    public bool IsEditable { get; set; }
    public string Source { get; set; } = "system-default";
    public string SourceTemplateId { get; set; } = string.Empty;
    public List<string> CompatiblePrimaryFamilies { get; set; } = [];
    /// <summary>
    /// Lookups ignore key case, so a parameter stored as "Key" is found when asked for as "key".
    /// </summary>
    public Dictionary<string, string> DefaultParameters { get; set; } = new(StringComparer.OrdinalIgnoreCase);
    public List<HeroSecondaryProfessionFieldConstraintDto> FieldConstraints { get; set; } = [];
}

public class HeroSecondaryProfessionFieldConstraintDto
{
    public string Key { get; set; } = string.Empty;
    public bool IsRequired { get; set; }
    public bool IsReadOnly { get; set; }
    public string? Description { get; set; }
}

public class HeroSecondaryProfessionBranchDto
{
    public string PrimaryProfessionId { get; set; } = string.Empty;
    public string PrimaryProfessionName { get; set; } = string.Empty;
    public string PrimaryProfessionFamily { get; set; } = string.Empty;
    public bool UseOmniRouteModelCatalog { get; set; }
    public string ModelCatalogSource { get; set; } = "system-default";
    public OmniRouteBranchCatalogStatusDto? OmniRouteCatalogStatus { get; set; }
    public List<HeroSecondaryProfessionSettingDto> SystemDefaultItems { get; set; } = [];
    public List<HeroSecondaryProfessionSettingDto> CustomItems { get; set; } = [];
}

public class HeroSecondaryProfessionSyncImpactDto
{
    public string SecondaryProfessionId { get; set; } = string.Empty;
    public string PrimaryProfessionId { get; set; } = string.Empty;
    public int AffectedHeroCount { get; set; }
    public int SkippedHeroCount { get; set; }
    public string? SyncToken { get; set; }
    public List<string> SampleHeroNames { get; set; } = [];
}

public class SaveHeroDungeonRosterDto
{
    /// <summary>
    /// Required only rejects null, so the default empty list passes validation; a roster with zero
    /// heroes is not refused by this attribute.
    /// </summary>
    [Required]
    public List<string> HeroIds { get; set; } = [];

    public int? ExpectedVersion { get; set; }
}

public class HeroStatusBarHistoryItemDto
{
    public string HistoryKey { get; set; } = string.Empty;
    public string HeroId { get; set; } = string.Empty;
    public string HeroName { get; set; } = string.Empty;
    public string EventType { get; set; } = string.Empty;
    public string SourceCategory { get; set; } = string.Empty;
    public string? SourceId { get; set; }
    public string Summary { get; set; } = string.Empty;
    public string? Status { get; set; }
    public long? ExperienceDelta { get; set; }
    public int? LevelBefore { get; set; }
    public int? LevelAfter { get; set; }
    /// <summary>
    /// A JsonElement stays readable only while the JsonDocument it came from is undisposed, so a
    /// value stored here should come from a live document or from Clone().
    /// </summary>
    public System.Text.Json.JsonElement? Payload { get; set; }
    public string? HeroIcon { get; set; }
    public DateTime OccurredAtUtc { get; set; }
}

public class HeroRealtimeDashboardLatestEventDto
{
    public string HistoryKey { get; set; } = string.Empty;
    public string EventType { get; set; } = string.Empty;
    public string SourceCategory { get; set; } = string.Empty;
    public string? SourceId { get; set; }
    public string Summary { get; set; } = string.Empty;
    public string? Status { get; set; }
    public long? ExperienceDelta { get; set; }
    public int? LevelBefore { get; set; }
    public int? LevelAfter { get; set; }
    public System.Text.Json.JsonElement? Payload { get; set; }
    public DateTime OccurredAtUtc { get; set; }
}

public class HeroStatusBarHistorySnapshotDto
{
    public List<HeroStatusBarHistoryItemDto> Items { get; set; } = [];
    public DateTime GeneratedAtUtc { get; set; }
}

public class QueryHeroHistoryInput
{
    /// <summary>
    /// Defaults to 20 when the caller omits it; nothing here sets a lower or upper bound, so zero
    /// or negative values pass through unchanged.
    /// </summary>
    public int PageSize { get; set; } = 20;
    public List<string>? EventTypes { get; set; }
    public DateTime? FromUtc { get; set; }
    public DateTime? ToUtc { get; set; }
    public string? Cursor { get; set; }
    public string? SourceCategory { get; set; }
}

public class RssFeedResponseDto
{
    public List<RssFeedItemDto> Items { get; set; } = [];
    public DateTime LastUpdated { get; set; }
}

public class RssFeedItemDto
{
    public string Title { get; set; } = string.Empty;
    public string Link { get; set; } = string.Empty;
    public DateTime PublishDate { get; set; }
    public string? Description { get; set; }
}
