using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace CalsaBex.Application.Contracts.Dto;

/// <summary>Spoken notifications: the voice and its rate, pitch and volume.</summary>
public sealed class FrontendConfigNotificationSpeechSettingsDto
{
    public bool Enabled { get; set; }
    public string? VoiceURI { get; set; }
    public double Rate { get; set; } = 1.0;
    public double Pitch { get; set; } = 1.0;
    public double Volume { get; set; } = 1.0;
    public string Lang { get; set; } = "zh-CN";

    /// <summary>Unknown JSON properties, kept so that an update can reject them.</summary>
    [JsonExtensionData]
    public IDictionary<string, JsonElement>? ExtraProperties { get; set; }
}
