/*
 * Describes one voice: its id and selection key, display name, optional description, asset path,
 * duration in milliseconds and category tags, followed by its plugin's id, display name, version,
 * status and source kind.
 */
using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class VoiceReminderVoiceDto
{
    [Id(0)] public string VoiceId { get; set; } = string.Empty;
    [Id(1)] public string SelectionKey { get; set; } = string.Empty;
    [Id(2)] public string DisplayName { get; set; } = string.Empty;
    [Id(3)] public string? Description { get; set; }
    [Id(4)] public string AssetPath { get; set; } = string.Empty;
    [Id(5)] public int DurationMs { get; set; }
    [Id(6)] public List<string> CategoryTags { get; set; } = [];
    /// <summary>
    /// The plugin fields are carried on each voice, so a voice list can be read without the package
    /// list.
    /// </summary>
    [Id(7)] public string PluginId { get; set; } = string.Empty;
    [Id(8)] public string PluginDisplayName { get; set; } = string.Empty;
    [Id(9)] public string PluginVersion { get; set; } = string.Empty;
    [Id(10)] public string PluginStatus { get; set; } = string.Empty;
    [Id(11)] public string SourceKind { get; set; } = string.Empty;
    [Id(12)] public bool IsSelectable { get; set; }
}
