using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace CalsaBex.Application.Contracts.Dto;

/// <summary>One session sort key and its direction.</summary>
public sealed class FrontendConfigSessionSortRuleDto
{
    public string Series { get; set; } = string.Empty;
    public string Direction { get; set; } = string.Empty;

    /// <summary>Unknown JSON properties, kept so that an update can reject them.</summary>
    [JsonExtensionData]
    public IDictionary<string, JsonElement>? ExtraProperties { get; set; }
}
