using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace CalsaBex.Application.Contracts.Dto;

/// <summary>The order of the session creation entries, with the list version and ISO 8601 update time.</summary>
public sealed class FrontendConfigSessionCreationOrderDto
{
    public List<FrontendConfigSessionCreationOrderEntryDto> Entries { get; set; } = [];
    public int Version { get; set; }
    public string? LastUpdated { get; set; }

    /// <summary>Unknown JSON properties, kept so that an update can reject them.</summary>
    [JsonExtensionData]
    public IDictionary<string, JsonElement>? ExtraProperties { get; set; }
}
