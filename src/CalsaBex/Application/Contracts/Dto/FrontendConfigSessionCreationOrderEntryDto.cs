using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace CalsaBex.Application.Contracts.Dto;

/// <summary>One creation entry: the proposal entry or a preset task by id.</summary>
public sealed class FrontendConfigSessionCreationOrderEntryDto
{
    public string Kind { get; set; } = string.Empty;
    public string? Id { get; set; }
    public bool Visible { get; set; }

    /// <summary>Unknown JSON properties, kept so that an update can reject them.</summary>
    [JsonExtensionData]
    public IDictionary<string, JsonElement>? ExtraProperties { get; set; }
}
