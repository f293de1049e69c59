/*
 * Describes one avatar plugin package: keys, name, version, description, source, status and
 * enablement state. It also has flags for bundled, selectable, enabled and toggleable, an entry
 * count, its style pack keys, its DLC details and any diagnostics.
 */
using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class HeroAvatarPluginPackageDto
{
    /// <summary>
    /// This is the key that HeroAvatarPluginEnablementRequestDto names. Entries and style packs
    /// hold it as PluginCatalogKey.
    /// </summary>
    [Id(0)] public string CatalogKey { get; set; } = string.Empty;
    [Id(1)] public string PluginId { get; set; } = string.Empty;
    [Id(2)] public string DisplayName { get; set; } = string.Empty;
    [Id(3)] public string Version { get; set; } = string.Empty;
    [Id(4)] public string? Description { get; set; }
    [Id(5)] public string SourceKind { get; set; } = string.Empty;
    [Id(6)] public string Status { get; set; } = string.Empty;
    [Id(7)] public string? EnablementState { get; set; }
    [Id(8)] public bool IsBundled { get; set; }
    [Id(9)] public bool IsSelectable { get; set; }
    [Id(10)] public bool IsEnabled { get; set; }
    [Id(11)] public bool CanToggle { get; set; }
    [Id(12)] public int SortOrder { get; set; }
    [Id(13)] public int EntryCount { get; set; }
    [Id(14)] public List<string> StylePackKeys { get; set; } = [];
    [Id(15)] public string DlcId { get; set; } = string.Empty;
    [Id(16)] public string? DlcDisplayName { get; set; }
    [Id(17)] public string? DlcVersion { get; set; }
    [Id(18)] public string? DlcLifecycleState { get; set; }
    [Id(19)] public List<HeroAvatarPluginDiagnosticDto> Diagnostics { get; set; } = [];
}
