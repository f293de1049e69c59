/*
 * Orleans-serializable types for saved scenario-hero favorites, all sealed and with every
 * collection and nested object non-null on construction. A favorite holds a versioned snapshot
 * that maps scenario keys to hero ID lists plus fallback hero IDs. The summary type carries the
 * same header fields, with scenario keys and a fallback count in place of a snapshot. A command
 * bundles a favorite with expected per-key versions, scenario definitions and available heroes,
 * and an apply result returns rosters, preserved keys and a fallback roster.
 */
using System;
using System.Collections.Generic;
using Orleans;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
[Alias("PCode.Application.Contracts.Dto.HeroScenarioFavoriteDto")]
public sealed class HeroScenarioFavoriteDto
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
    public HeroScenarioFavoriteSnapshotDto Snapshot { get; set; } = new();
}

[GenerateSerializer]
[Alias("PCode.Application.Contracts.Dto.HeroScenarioFavoriteSnapshotDto")]
public sealed class HeroScenarioFavoriteSnapshotDto
{
    /// <summary>
    /// SchemaVersion starts at 1 for every new snapshot; nothing in these types reads or checks it.
    /// </summary>
    [Id(0)]
    public int SchemaVersion { get; set; } = 1;

    /// <summary>
    /// Scenario keys compare ordinally, so "Review" and "review" are separate entries; each hero ID
    /// list sits inside a HeroScenarioFavoriteHeroIdsDto rather than directly as the value.
    /// </summary>
    [Id(1)]
    public Dictionary<string, HeroScenarioFavoriteHeroIdsDto> ScenarioHeroIdsByKey { get; set; } = new(StringComparer.Ordinal);

    [Id(2)]
    public List<string> FallbackHeroIds { get; set; } = new();
}

[GenerateSerializer]
[Alias("PCode.Application.Contracts.Dto.HeroScenarioFavoriteHeroIdsDto")]
public sealed class HeroScenarioFavoriteHeroIdsDto
{
    [Id(0)]
    public List<string> HeroIds { get; set; } = new();
}

[GenerateSerializer]
[Alias("PCode.Application.Contracts.Dto.HeroScenarioFavoriteSummaryDto")]
public sealed class HeroScenarioFavoriteSummaryDto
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
    public List<string> ScenarioKeys { get; set; } = new();

    [Id(6)]
    public int FallbackHeroCount { get; set; }
}

[GenerateSerializer]
[Alias("PCode.Application.Contracts.Dto.HeroScenarioFavoritePreconditionDto")]
public sealed class HeroScenarioFavoritePreconditionDto
{
    /// <summary>
    /// Maps keys to int versions using the same case-sensitive ordinal comparison as the snapshot's
    /// scenario keys.
    /// </summary>
    [Id(0)]
    public Dictionary<string, int> VersionsByKey { get; set; } = new(StringComparer.Ordinal);
}

[GenerateSerializer]
[Alias("PCode.Application.Contracts.Dto.HeroScenarioFavoriteApplyResultDto")]
public sealed class HeroScenarioFavoriteApplyResultDto
{
    [Id(0)]
    public string FavoriteId { get; set; } = string.Empty;

    [Id(1)]
    public int FavoriteVersion { get; set; }

    [Id(2)]
    public List<HeroScenarioRosterDto> Scenarios { get; set; } = new();

    [Id(3)]
    public List<string> PreservedScenarioKeys { get; set; } = new();

    [Id(4)]
    public HeroScenarioRosterDto Fallback { get; set; } = new();
}

[GenerateSerializer]
[Alias("PCode.Application.Contracts.Dto.HeroScenarioFavoriteCommandDto")]
public sealed class HeroScenarioFavoriteCommandDto
{
    [Id(0)]
    public HeroScenarioFavoriteDto Favorite { get; set; } = new();

    [Id(1)]
    public HeroScenarioFavoritePreconditionDto ExpectedLive { get; set; } = new();

    [Id(2)]
    public List<HeroScenarioCatalogItemDto> Definitions { get; set; } = new();

    [Id(3)]
    public List<HeroScenarioMemberDto> AvailableHeroes { get; set; } = new();
}
