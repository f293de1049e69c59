using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Text.Json;
using System.Text.Json.Serialization;
using MessagePack;
using KeyAttribute = MessagePack.KeyAttribute;
using Orleans;

namespace CalsaBex.Models;

/// <summary>
/// Base class for all message content blocks.
/// Supports polymorphic JSON serialization of the derived block types.
/// </summary>
[MessagePackObject]
[GenerateSerializer]
[Alias("PCode.Models.MessageContentBlock")]
[JsonPolymorphic(TypeDiscriminatorPropertyName = "type")]
[JsonDerivedType(typeof(CodeExecutionBlock))]
[JsonDerivedType(typeof(DocumentContentBlock))]
[JsonDerivedType(typeof(ImageContentBlock))]
[JsonDerivedType(typeof(ResultContentBlock))]
[JsonDerivedType(typeof(TextContentBlock))]
[JsonDerivedType(typeof(ThinkingContentBlock))]
[JsonDerivedType(typeof(ToolResultContentBlock))]
[JsonDerivedType(typeof(ToolUseContentBlock))]
// MessagePack writes a block as [its ContentBlockType number, its members], so a list of blocks
// keeps each block's own type.
[Union((int)ContentBlockType.Text, typeof(TextContentBlock))]
[Union((int)ContentBlockType.Thinking, typeof(ThinkingContentBlock))]
[Union((int)ContentBlockType.ToolUse, typeof(ToolUseContentBlock))]
[Union((int)ContentBlockType.ToolResult, typeof(ToolResultContentBlock))]
[Union((int)ContentBlockType.Image, typeof(ImageContentBlock))]
[Union((int)ContentBlockType.Document, typeof(DocumentContentBlock))]
[Union((int)ContentBlockType.CodeExecution, typeof(CodeExecutionBlock))]
[Union((int)ContentBlockType.Result, typeof(ResultContentBlock))]
public abstract class MessageContentBlock
{
    /// <summary>
    /// Each new instance gets a fresh GUID, which a deserialized value replaces. The base uses ids
    /// 0 to 3, so derived blocks number their own members from 4.
    /// </summary>
    [Id(0)] [Key("id")] public string Id { get; set; } = Guid.NewGuid().ToString();
    [Id(1)] [Key("type")] public ContentBlockType Type { get; private set; }
    [Id(2)] [Key("order")] public int Order { get; set; }

    /// <summary>
    /// Metadata as a JSON string for MessagePack serialization.
    /// Use the Metadata property to get/set as a dictionary.
    /// </summary>
    [Id(3)] [Key("metadataJson")] public string MetadataJson { get; set; }

    /// <summary>
    /// Metadata as a dictionary. Automatically serializes to/from MetadataJson.
    /// </summary>
    [NotMapped]
    [IgnoreMember]
    public Dictionary<string, object> Metadata
    {
        // Each read builds a new dictionary, so changes to it are lost unless the dictionary is
        // assigned back. With System.Text.Json, the values come back as JsonElement rather than
        // their original types.
        get => string.IsNullOrEmpty(MetadataJson) 
            ? new Dictionary<string, object>() 
            : JsonSerializer.Deserialize<Dictionary<string, object>>(MetadataJson) ?? new Dictionary<string, object>();
        // Assigning null stores the text "null". The getter then deserializes that to null and
        // falls back to an empty dictionary.
        set => MetadataJson = JsonSerializer.Serialize(value);
    }

    protected MessageContentBlock()
    {
        // Calls an abstract method before the derived constructor runs, so overrides must return a
        // constant and never read instance state. Because the setter is private, Type is always
        // the value the concrete class reports.
        Type = GetBlockType();
    }

    protected abstract ContentBlockType GetBlockType();
}

/// <summary>
/// Result block for when a conversation turn completes (success or error)
/// </summary>
[MessagePackObject]
[GenerateSerializer]
[Alias("PCode.Models.ResultContentBlock")]
public class ResultContentBlock : MessageContentBlock
{
    /// <summary>
    /// "success" or "error"
    /// </summary>
    [Id(4)]
    [Key("subtype")]
    public string Subtype { get; set; } = string.Empty;

    /// <summary>
    /// Duration in milliseconds
    /// </summary>
    [Id(5)]
    [Key("durationMs")]
    public int DurationMs { get; set; }

    /// <summary>
    /// Duration of API calls in milliseconds
    /// </summary>
    [Id(6)]
    [Key("durationApiMs")]
    public int DurationApiMs { get; set; }

    /// <summary>
    /// True if an error occurred
    /// </summary>
    [Id(7)]
    [Key("isError")]
    public bool IsError { get; set; }

    /// <summary>
    /// Number of conversation turns
    /// </summary>
    [Id(8)]
    [Key("numTurns")]
    public int NumTurns { get; set; }

    /// <summary>
    /// Total cost in USD
    /// </summary>
    [Id(9)]
    [Key("totalCostUsd")]
    public double? TotalCostUsd { get; set; }

    /// <summary>
    /// API usage statistics
    /// </summary>
    [Id(10)]
    [Key("usage")]
    public string? Usage { get; set; }

    /// <summary>
    /// Final result text (if success)
    /// </summary>
    [Id(11)]
    [Key("result")]
    public string? Result { get; set; }

    protected override ContentBlockType GetBlockType() => ContentBlockType.Result;
}

/// <summary>
/// Plain text message content
/// </summary>
[MessagePackObject]
[GenerateSerializer]
[Alias("PCode.Models.TextContentBlock")]
public class TextContentBlock : MessageContentBlock
{
    [Required]
    [Id(4)] [Key("text")] public string Text { get; set; } = "";
    [Id(5)] [Key("format")] public TextFormat Format { get; set; } = TextFormat.Markdown;
    /// <summary>
    /// Null and an empty list both mean the text has no citations.
    /// </summary>
    [Id(6)] [Key("citations")] public List<Citation>? Citations { get; set; }

    protected override ContentBlockType GetBlockType() => ContentBlockType.Text;
}

/// <summary>
/// Thinking/reasoning content from extended thinking models
/// </summary>
[MessagePackObject]
[GenerateSerializer]
[Alias("PCode.Models.ThinkingContentBlock")]
public class ThinkingContentBlock : MessageContentBlock
{
    [Id(4)] [Key("content")] public string Content { get; set; } = "";
    [Id(5)] [Key("isRedacted")] public bool IsRedacted { get; set; }
    [Id(6)] [Key("signature")] public string? Signature { get; set; }

    protected override ContentBlockType GetBlockType() => ContentBlockType.Thinking;
}
