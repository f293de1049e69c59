/*
 * The full avatar catalog: version, generation time in UTC, default avatar id, featured style
 * keys, enabled and disabled plugin packages, style packs and every manifest entry.
 */
using System;
using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class HeroAvatarCatalogDto
{
    [Id(0)] public string CatalogVersion { get; set; } = string.Empty;
    [Id(1)] public DateTime GeneratedAtUtc { get; set; }
    [Id(2)] public string DefaultAvatarId { get; set; } = string.Empty;
    /// <summary>
    /// Unlike the list fields, this one has no initializer, so it is null until set.
    /// </summary>
    [Id(3)] public IReadOnlyList<string> FeaturedStyleKeys { get; set; }
    [Id(4)] public List<HeroAvatarPluginPackageDto> Plugins { get; set; } = [];
    [Id(5)] public List<HeroAvatarPluginPackageDto> DisabledPlugins { get; set; } = [];
    [Id(6)] public List<HeroAvatarStylePackDto> StylePacks { get; set; } = [];
    [Id(7)] public List<HeroAvatarManifestEntryDto> Entries { get; set; } = [];
}
