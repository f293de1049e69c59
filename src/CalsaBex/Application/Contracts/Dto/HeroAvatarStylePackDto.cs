/*
 * One avatar style pack: key, label, summary, variant type and an optional asset base path. It
 * includes the owning plugin's and DLC's details with their states, and whether the pack is
 * selectable or featured.
 */
namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class HeroAvatarStylePackDto
{
    [Id(0)] public string Key { get; set; } = string.Empty;
    [Id(1)] public string Label { get; set; } = string.Empty;
    [Id(2)] public string Summary { get; set; } = string.Empty;
    [Id(3)] public string VariantType { get; set; } = string.Empty;
    [Id(4)] public string? AssetBasePath { get; set; }
    [Id(5)] public string PluginCatalogKey { get; set; } = string.Empty;
    [Id(6)] public string PluginId { get; set; } = string.Empty;
    [Id(7)] public string PluginDisplayName { get; set; } = string.Empty;
    [Id(8)] public string PluginVersion { get; set; } = string.Empty;
    [Id(9)] public string PluginStatus { get; set; } = string.Empty;
    [Id(10)] public string PluginSourceKind { get; set; } = string.Empty;
    [Id(11)] public string DlcId { get; set; } = string.Empty;
    [Id(12)] public string? DlcDisplayName { get; set; }
    [Id(13)] public string? DlcVersion { get; set; }
    [Id(14)] public string? DlcLifecycleState { get; set; }
    [Id(15)] public string? PluginEnablementState { get; set; }
    [Id(16)] public bool IsSelectable { get; set; }
    /// <summary>
    /// This is a flag on each pack. The catalog separately lists featured style keys in
    /// FeaturedStyleKeys.
    /// </summary>
    [Id(17)] public bool IsFeatured { get; set; }
}
