/*
 * Describes one voice reminder plugin package: id, display name, version, optional description,
 * source kind and status, whether it is bundled and selectable, its sort order and voice count,
 * the minimum web and API versions, its selection keys and its diagnostics.
 */
using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class VoiceReminderPluginPackageDto
{
    [Id(0)] public string PluginId { get; set; } = string.Empty;
    [Id(1)] public string DisplayName { get; set; } = string.Empty;
    [Id(2)] public string Version { get; set; } = string.Empty;
    [Id(3)] public string? Description { get; set; }
    [Id(4)] public string SourceKind { get; set; } = string.Empty;
    [Id(5)] public string Status { get; set; } = string.Empty;
    [Id(6)] public bool IsBundled { get; set; }
    [Id(7)] public bool IsSelectable { get; set; }
    [Id(8)] public int SortOrder { get; set; }
    [Id(9)] public int VoiceCount { get; set; }
    /// <summary>
    /// Both minimum versions are held as plain strings, empty by default.
    /// </summary>
    [Id(10)] public string MinWebVersion { get; set; } = string.Empty;
    [Id(11)] public string MinApiVersion { get; set; } = string.Empty;
    [Id(12)] public List<string> SelectionKeys { get; set; } = [];
    [Id(13)] public List<VoiceReminderPluginDiagnosticDto> Diagnostics { get; set; } = [];
}
