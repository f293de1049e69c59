using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace CalsaBex.Application.Contracts.Dto;

/// <summary>The scrolling status bar and the sources it shows.</summary>
public sealed class FrontendConfigStatusBarScrollDto
{
    public bool Enabled { get; set; } = true;
    public FrontendConfigStatusBarScrollSourcesDto? Sources { get; set; }

    /// <summary>Unknown JSON properties, kept so that an update can reject them.</summary>
    [JsonExtensionData]
    public IDictionary<string, JsonElement>? ExtraProperties { get; set; }
}
