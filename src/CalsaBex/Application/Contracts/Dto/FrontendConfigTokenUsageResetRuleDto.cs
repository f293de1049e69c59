using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace CalsaBex.Application.Contracts.Dto;

/// <summary>Notifies when the token quota resets.</summary>
public sealed class FrontendConfigTokenUsageResetRuleDto
{
    public bool Enabled { get; set; }
    public FrontendConfigGlobalNotificationChannelsDto Channels { get; set; }
    public string SoundKey { get; set; } = string.Empty;

    /// <summary>Unknown JSON properties, kept so that an update can reject them.</summary>
    [JsonExtensionData]
    public IDictionary<string, JsonElement>? ExtraProperties { get; set; }
}
