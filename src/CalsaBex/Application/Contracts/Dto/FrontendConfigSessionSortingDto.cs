using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace CalsaBex.Application.Contracts.Dto;

/// <summary>How the session list is sorted.</summary>
public sealed class FrontendConfigSessionSortingDto
{
    public string Mode { get; set; } = string.Empty;
    public List<FrontendConfigSessionSortRuleDto> SortRules { get; set; } = [];

    /// <summary>Unknown JSON properties, kept so that an update can reject them.</summary>
    [JsonExtensionData]
    public IDictionary<string, JsonElement>? ExtraProperties { get; set; }
}
