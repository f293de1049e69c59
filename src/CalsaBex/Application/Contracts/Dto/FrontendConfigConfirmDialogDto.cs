using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace CalsaBex.Application.Contracts.Dto;

/// <summary>Whether a confirmation is asked, globally and per action type.</summary>
public sealed class FrontendConfigConfirmDialogDto
{
    public bool GlobalEnabled { get; set; }
    public Dictionary<string, bool> Actions { get; set; } = new();

    /// <summary>Unknown JSON properties, kept so that an update can reject them.</summary>
    [JsonExtensionData]
    public IDictionary<string, JsonElement>? ExtraProperties { get; set; }
}
