/*
 * One avatar image in the catalog. It holds its asset paths, the sizes available and a path for
 * each size, and the style, variant and colour it belongs to with their labels. It also has an
 * accent, a slot and order, alt text, the plugin and DLC package it comes from with their states,
 * and whether it can be selected.
 */
using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class HeroAvatarManifestEntryDto
{
    [Id(0)] public string Id { get; set; } = string.Empty;
    [Id(1)] public string AssetPath { get; set; } = string.Empty;
    [Id(2)] public string DefaultAssetPath { get; set; } = string.Empty;
    [Id(3)] public int DefaultSize { get; set; }
    /// <summary>
    /// This has no initializer, so it is null until set. AssetPathsBySize below starts as an empty
    /// dictionary keyed by integer size.
    /// </summary>
    [Id(4)] public IReadOnlyList<int> AvailableSizes { get; set; }
    [Id(5)] public Dictionary<int, string> AssetPathsBySize { get; set; } = new();
    [Id(6)] public string StyleKey { get; set; } = string.Empty;
    [Id(7)] public string StyleLabel { get; set; } = string.Empty;
    [Id(8)] public string StyleSummary { get; set; } = string.Empty;
    [Id(9)] public string VariantKey { get; set; } = string.Empty;
    [Id(10)] public string VariantLabel { get; set; } = string.Empty;
    [Id(11)] public string ColorKey { get; set; } = string.Empty;
    [Id(12)] public string ColorLabel { get; set; } = string.Empty;
    [Id(13)] public string Accent { get; set; } = string.Empty;
    [Id(14)] public int Slot { get; set; }
    [Id(15)] public int Order { get; set; }
    [Id(16)] public string Alt { get; set; } = string.Empty;
    /// <summary>
    /// These plugin and DLC fields mirror the fields of the same names on
    /// HeroAvatarPluginPackageDto, with a Plugin prefix where needed. They are copied onto each
    /// entry.
    /// </summary>
    [Id(17)] public string PluginCatalogKey { get; set; } = string.Empty;
    [Id(18)] public string PluginId { get; set; } = string.Empty;
    [Id(19)] public string PluginDisplayName { get; set; } = string.Empty;
    [Id(20)] public string PluginVersion { get; set; } = string.Empty;
    [Id(21)] public string PluginStatus { get; set; } = string.Empty;
    [Id(22)] public string PluginSourceKind { get; set; } = string.Empty;
    [Id(23)] public string DlcId { get; set; } = string.Empty;
    [Id(24)] public string? DlcDisplayName { get; set; }
    [Id(25)] public string? DlcVersion { get; set; }
    [Id(26)] public string? DlcLifecycleState { get; set; }
    [Id(27)] public string? PluginEnablementState { get; set; }
    [Id(28)] public bool IsSelectable { get; set; }
}
