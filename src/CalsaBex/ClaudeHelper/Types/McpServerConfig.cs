/*
 * Defines two MCP server configurations, HTTP and SSE, with the same shape: a fixed type tag
 * written as "type", a required URL and optional headers.
 */
using System.Text.Json.Serialization;

namespace CalsaBex.ClaudeHelper.Types;

/// <summary>
/// HTTP/StreamableHttp MCP server configuration
/// </summary>
public record McpHttpServerConfig : IMcpServerConfig
{
    /// <summary>
    /// Type is get-only, so the serializer writes it out but it can never be set; the record kind
    /// alone fixes its value.
    /// </summary>
    [JsonPropertyName("type")]
    public string Type => "http";

    [JsonPropertyName("url")]
    public required string Url { get; init; }

    [JsonPropertyName("headers")]
    public IReadOnlyDictionary<string, string>? Headers { get; init; }
}

/// <summary>
/// Server-Sent Events MCP server configuration
/// </summary>
public record McpSSEServerConfig : IMcpServerConfig
{
    [JsonPropertyName("type")]
    public string Type => "sse";

    [JsonPropertyName("url")]
    public required string Url { get; init; }

    [JsonPropertyName("headers")]
    public IReadOnlyDictionary<string, string>? Headers { get; init; }
}
