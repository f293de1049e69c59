/*
 * Describes a tool invocation the model requested, with its name, id and parameter text. It uses
 * the same Orleans, MessagePack and envelope-on-a-copy scheme as the tool-result block.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using MessagePack;
using KeyAttribute = MessagePack.KeyAttribute;
using Orleans;

namespace CalsaBex.Models;

/// <summary>
/// Represents tool invocation request from the model.
/// </summary>
[GenerateSerializer]
[Alias("PCode.Models.ToolUseContentBlock")]
[MessagePackObject(false)]
public class ToolUseContentBlock : MessageContentBlock
{
    /// <summary>
    /// Under DataAnnotations validation, Required rejects the empty default, so callers must set a
    /// name.
    /// </summary>
    [Required]
    [Id(4)]
    [Key("toolName")]
    public string ToolName { get; set; } = "";

    [Required]
    [Id(5)]
    [Key("toolId")]
    public string ToolId { get; set; } = "";

    /// <summary>
    /// Parameters is kept as raw text, and nothing here parses or checks it.
    /// </summary>
    [Id(6)]
    [Key("parameters")]
    public string Parameters { get; set; } = string.Empty;

    [NotMapped]
    [System.Text.Json.Serialization.JsonIgnore(Condition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull)]
    [Key("toolCall")]
    [field: NonSerialized]
    public ToolCallEnvelope? ToolCall { get; set; }

    public ToolUseContentBlock WithToolCall(ToolCallEnvelope toolCall)
    {
        ArgumentNullException.ThrowIfNull(toolCall);

        // This is a shallow copy, so the original block stays unchanged and shares its strings
        // with the clone.
        var clone = (ToolUseContentBlock)MemberwiseClone();
        clone.ToolCall = toolCall;
        return clone;
    }

    protected override ContentBlockType GetBlockType() => ContentBlockType.ToolUse;
}
