using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace CalsaBex.Application.Contracts.Dto;

/// <summary>Warns when token usage passes a threshold.</summary>
public sealed class FrontendConfigTokenUsageWarningRuleDto
{
    public bool Enabled { get; set; }
    public FrontendConfigGlobalNotificationChannelsDto Channels { get; set; }
    public int ThresholdPercent { get; set; }
    public string SoundKey { get; set; } = string.Empty;

    /// <summary>Unknown JSON properties, kept so that an update can reject them.</summary>
    [JsonExtensionData]
    public IDictionary<string, JsonElement>? ExtraProperties { get; set; }
}
