using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace CalsaBex.Application.Contracts.Dto;

/// <summary>Notification sounds: the volume, the sound key per event and the repaired voice reminder selections.</summary>
public sealed class FrontendConfigNotificationSoundSettingsDto
{
    public bool Enabled { get; set; }
    public double Volume { get; set; } = 0.75;
    public Dictionary<string, string> Sounds { get; set; } = new();
    public List<FrontendConfigVoiceReminderSelectionRepairDto> Repairs { get; set; } = [];

    /// <summary>Unknown JSON properties, kept so that an update can reject them.</summary>
    [JsonExtensionData]
    public IDictionary<string, JsonElement>? ExtraProperties { get; set; }
}
