using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace CalsaBex.Application.Contracts.Dto;

/// <summary>Which projects are shown: "all", or "custom" with the selected ids.</summary>
public sealed class FrontendConfigProjectScopeDto
{
    public string ScopeMode { get; set; } = "all";
    public List<string> SelectedProjectIds { get; set; } = [];

    /// <summary>Unknown JSON properties, kept so that an update can reject them.</summary>
    [JsonExtensionData]
    public IDictionary<string, JsonElement>? ExtraProperties { get; set; }
}
