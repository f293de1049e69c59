using System.Text.Json;
using System.Text.Json.Serialization;

namespace CalsaBex.ClaudeHelper.AcpImp;

/// <summary>
/// Response to write text file request
/// </summary>
public record WriteTextFileResponse
{
    /// <summary>
    /// Extension metadata
    /// </summary>
    [JsonPropertyName("_meta")]
    public JsonElement? Meta { get; init; }
}
