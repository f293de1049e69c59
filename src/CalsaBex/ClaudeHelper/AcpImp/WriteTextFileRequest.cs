using System.Text.Json;
using System.Text.Json.Serialization;

namespace CalsaBex.ClaudeHelper.AcpImp;

/// <summary>
/// Request to write text file
/// </summary>
public record WriteTextFileRequest
{
    /// <summary>
    /// Extension metadata
    /// </summary>
    [JsonPropertyName("_meta")]
    public JsonElement? Meta { get; init; }

    /// <summary>
    /// Session ID
    /// </summary>
    [JsonPropertyName("sessionId")]
    public required string SessionId { get; init; }

    /// <summary>
    /// File path to write
    /// </summary>
    [JsonPropertyName("path")]
    public required string Path { get; init; }

    /// <summary>
    /// File content
    /// </summary>
    [JsonPropertyName("content")]
    public required string Content { get; init; }
}
