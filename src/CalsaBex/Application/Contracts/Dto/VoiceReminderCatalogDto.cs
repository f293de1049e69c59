/*
 * Returns the voice reminder catalog: its version and generation time, the plugin packages, the
 * disabled plugin packages, the voices and catalog-level diagnostics.
 */
using System;
using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class VoiceReminderCatalogDto
{
    [Id(0)] public string CatalogVersion { get; set; } = string.Empty;
    [Id(1)] public DateTime GeneratedAtUtc { get; set; }
    [Id(2)] public List<VoiceReminderPluginPackageDto> Plugins { get; set; } = [];
    /// <summary>
    /// Disabled packages are kept in their own list, apart from Plugins.
    /// </summary>
    [Id(3)] public List<VoiceReminderPluginPackageDto> DisabledPlugins { get; set; } = [];
    [Id(4)] public List<VoiceReminderVoiceDto> Voices { get; set; } = [];
    [Id(5)] public List<VoiceReminderPluginDiagnosticDto> Diagnostics { get; set; } = [];
}
