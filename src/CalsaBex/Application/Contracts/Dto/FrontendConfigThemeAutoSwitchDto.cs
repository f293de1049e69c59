using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace CalsaBex.Application.Contracts.Dto;

/// <summary>Switches the theme to the given mode after an idle interval.</summary>
public sealed class FrontendConfigThemeAutoSwitchDto
{
    public bool Enabled { get; set; }
    public string Mode { get; set; } = string.Empty;
    public int IntervalMinutes { get; set; } = 30;

    /// <summary>Unknown JSON properties, kept so that an update can reject them.</summary>
    [JsonExtensionData]
    public IDictionary<string, JsonElement>? ExtraProperties { get; set; }
}
