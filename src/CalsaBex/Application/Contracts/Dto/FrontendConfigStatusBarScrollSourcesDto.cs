using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace CalsaBex.Application.Contracts.Dto;

/// <summary>Which sources the status bar scrolls through.</summary>
public sealed class FrontendConfigStatusBarScrollSourcesDto
{
    public bool Tips { get; set; } = true;
    public bool Promote { get; set; } = true;

    /// <summary>Unknown JSON properties, kept so that an update can reject them.</summary>
    [JsonExtensionData]
    public IDictionary<string, JsonElement>? ExtraProperties { get; set; }
}
