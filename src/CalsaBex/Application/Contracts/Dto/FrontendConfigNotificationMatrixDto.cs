using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace CalsaBex.Application.Contracts.Dto;

/// <summary>Per-channel switches for each session status (toast, browser, speech).</summary>
public sealed class FrontendConfigNotificationMatrixDto
{
    public Dictionary<string, bool> Toast { get; set; } = new();
    public Dictionary<string, bool> Browser { get; set; } = new();
    public Dictionary<string, bool> Speech { get; set; } = new();

    /// <summary>Unknown JSON properties, kept so that an update can reject them.</summary>
    [JsonExtensionData]
    public IDictionary<string, JsonElement>? ExtraProperties { get; set; }
}
