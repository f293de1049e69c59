using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using JsonIgnoreAttribute = Newtonsoft.Json.JsonIgnoreAttribute;
using JsonPropertyAttribute = Newtonsoft.Json.JsonPropertyAttribute;

namespace CalsaBex.Models;

/// <summary>
/// Content block type enumeration.
/// </summary>
public enum ContentBlockType
{
    /// <summary>Text content block</summary>
    Text,

    /// <summary>Tool use request block</summary>
    ToolUse,

    /// <summary>Tool execution result block</summary>
    ToolResult
}

/// <summary>
/// Base class for message content blocks.
/// </summary>
[Orleans.GenerateSerializer]
[Newtonsoft.Json.JsonConverter(typeof(ContentBlockJsonConverter))]
public abstract class MessageContentBlock
{
    /// <summary>
    /// Type of the content block.
    /// </summary>
    [JsonProperty(PropertyName = "type", Order = -2)]
    public string Type { get; set; }

    /// <summary>
    /// Block type enum for type-safe operations.
    /// </summary>
    [JsonIgnore]
    public abstract ContentBlockType BlockType { get; }

    /// <summary>
    /// Cached tool metadata parsed from ToolUse JSON.
    /// </summary>
    [JsonIgnore]
    public Dictionary<string, string>? CachedToolMetadata { get; set; }
}

/// <summary>
/// Text content block.
/// </summary>
[Orleans.GenerateSerializer]
public class TextContentBlock : MessageContentBlock
{
    /// <summary>
    /// Text content.
    /// </summary>
    [Orleans.Id(0)]
    [JsonProperty(PropertyName = "text")]
    public string? Text { get; set; }

    /// <inheritdoc/>
    public override ContentBlockType BlockType => ContentBlockType.Text;

    /// <summary>
    /// Constructor for text content block.
    /// </summary>
    public TextContentBlock() { Type = "text"; }

    /// <summary>
    /// Constructor with text content.
    /// </summary>
    public TextContentBlock(string text) : this() { Text = text; }
}

/// <summary>
/// Tool use content block representing a tool call.
/// </summary>
[Orleans.GenerateSerializer]
public class ToolUseContentBlock : MessageContentBlock
{
    /// <summary>
    /// Name of the tool being called.
    /// </summary>
    [Orleans.Id(0)]
    [JsonProperty(PropertyName = "tool_name")]
    public string? ToolName { get; set; }

    /// <summary>
    /// Unique identifier for the tool call (matches corresponding ToolResultContentBlock).
    /// </summary>
    [Orleans.Id(1)]
    [JsonProperty(PropertyName = "id")]
    public string? ToolId { get; set; }

    /// <summary>
    /// Parameters passed to the tool.
    /// </summary>
    [Orleans.Id(2)]
    [JsonProperty(PropertyName = "parameters")]
    public Dictionary<string, object>? Parameters { get; set; }

    /// <inheritdoc/>
    public override ContentBlockType BlockType => ContentBlockType.ToolUse;

    /// <summary>
    /// Constructor for tool use content block.
    /// </summary>
    public ToolUseContentBlock() { Type = "tool_use"; }
}
