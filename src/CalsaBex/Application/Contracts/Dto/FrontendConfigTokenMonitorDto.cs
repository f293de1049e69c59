using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace CalsaBex.Application.Contracts.Dto;

/// <summary>The token monitor settings. Secrets go in only; the snapshot reports whether one is stored.</summary>
public sealed class FrontendConfigTokenMonitorDto
{
    public bool Enabled { get; set; }
    public string? HostHubAddress { get; set; }
    public bool HasHostHubSecret { get; set; }
    public string? MagpieAddress { get; set; }
    public bool HasMagpieApiKey { get; set; }
    public string? UsageSource { get; set; }
    public string? QuotaSource { get; set; }
    public string? QuotaProgressMode { get; set; }
    public string? HostHubSecret { get; set; }
    public bool ClearHostHubSecret { get; set; }
    public string? MagpieApiKey { get; set; }
    public bool ClearMagpieApiKey { get; set; }

    /// <summary>Unknown JSON properties, kept so that an update can reject them.</summary>
    [JsonExtensionData]
    public IDictionary<string, JsonElement>? ExtraProperties { get; set; }
}
