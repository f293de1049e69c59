using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace CalsaBex.Application.Contracts.Dto;

/// <summary>A voice reminder selection that was repaired, with the key before and after.</summary>
public sealed class FrontendConfigVoiceReminderSelectionRepairDto
{
    public string Status { get; set; } = string.Empty;
    public string PreviousSelectionKey { get; set; } = string.Empty;
    public string RepairedSelectionKey { get; set; } = string.Empty;

    /// <summary>Unknown JSON properties, kept so that an update can reject them.</summary>
    [JsonExtensionData]
    public IDictionary<string, JsonElement>? ExtraProperties { get; set; }
}
