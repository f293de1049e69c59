/*
 * Holds an adventure probe offer with hero, plugin, style, scene, text keys, fallback text, cost
 * and a created/expiry time pair, made serializable for Orleans through the generator attribute, a
 * fixed alias and numbered field ids.
 */
using System;
using System.Collections.Generic;
using Orleans;

namespace CalsaBex.Application.Contracts.Dto;

/// <summary>
/// The Id numbers name fields on the wire, so renumbering or reusing one breaks reading data
/// written earlier; the alias string must stay fixed for the same reason.
/// </summary>
[GenerateSerializer]
[Alias("PCode.Application.Contracts.Dto.AdventureProbePayloadDto")]
public class AdventureProbePayloadDto
{
    [Id(0)] public string ProbeId { get; set; } = string.Empty;
    [Id(1)] public string HeroId { get; set; } = string.Empty;
    /// <summary>
    /// HeroName is the only string here that may be null; the others default to empty.
    /// </summary>
    [Id(2)] public string? HeroName { get; set; }
    [Id(3)] public string PluginId { get; set; } = string.Empty;
    [Id(4)] public string StyleId { get; set; } = string.Empty;
    [Id(5)] public string SceneId { get; set; } = string.Empty;
    [Id(6)] public string SceneTitleKey { get; set; } = string.Empty;
    [Id(7)] public string SceneSummaryKey { get; set; } = string.Empty;
    [Id(8)] public string FallbackTitle { get; set; } = string.Empty;
    [Id(9)] public string FallbackSummary { get; set; } = string.Empty;
    [Id(10)] public long CostPowerM { get; set; }
    [Id(11)] public DateTime CreatedAtUtc { get; set; }
    [Id(12)] public DateTime ExpiresAtUtc { get; set; }
    /// <summary>
    /// Keys match case-insensitively only in this default instance; a dictionary assigned through
    /// the setter keeps whatever comparer it was built with.
    /// </summary>
    [Id(13)] public Dictionary<string, string> TextArgs { get; set; } =
        new(StringComparer.OrdinalIgnoreCase);
}
