using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace CalsaBex.Application.Contracts.Dto;

/// <summary>A reusable review comment; the times are Unix milliseconds.</summary>
public sealed class FrontendConfigCommonCommentDto
{
    public string Id { get; set; } = string.Empty;
    public string Label { get; set; } = string.Empty;
    public string? Content { get; set; }
    public string? Icon { get; set; }
    public string? Color { get; set; }
    public bool IsDefault { get; set; }
    public long CreatedAt { get; set; }
    public long UpdatedAt { get; set; }

    /// <summary>Unknown JSON properties, kept so that an update can reject them.</summary>
    [JsonExtensionData]
    public IDictionary<string, JsonElement>? ExtraProperties { get; set; }
}
