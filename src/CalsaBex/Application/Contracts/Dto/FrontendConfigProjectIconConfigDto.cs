using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace CalsaBex.Application.Contracts.Dto;

/// <summary>The project icon settings: the default icon mode and one entry per project id.</summary>
public sealed class FrontendConfigProjectIconConfigDto
{
    public string DefaultIconMode { get; set; } = string.Empty;
    public Dictionary<string, FrontendConfigProjectIconEntryDto> Projects { get; set; } = new();

    /// <summary>Unknown JSON properties, kept so that an update can reject them.</summary>
    [JsonExtensionData]
    public IDictionary<string, JsonElement>? ExtraProperties { get; set; }
}

/// <summary>The icon of one project: its mode and the mode's value.</summary>
public sealed class FrontendConfigProjectIconEntryDto
{
    public string IconMode { get; set; } = string.Empty;
    public string IconValue { get; set; } = string.Empty;

    /// <summary>Unknown JSON properties, kept so that an update can reject them.</summary>
    [JsonExtensionData]
    public IDictionary<string, JsonElement>? ExtraProperties { get; set; }
}
