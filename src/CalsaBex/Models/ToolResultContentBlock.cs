/*
 * Holds what a tool returned for one call. Orleans serializes it through its Id numbers and
 * MessagePack through its string keys, and an envelope is attached only on a copy.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;
using System.Text.Json.Serialization;
using MessagePack;
using KeyAttribute = MessagePack.KeyAttribute;
using Orleans;

namespace CalsaBex.Models;

/// <summary>
/// Represents tool result content (what the tool returned).
/// </summary>
[GenerateSerializer]
[Alias("PCode.Models.ToolResultContentBlock")]
[MessagePackObject(false)]
public class ToolResultContentBlock : MessageContentBlock
{
    [Id(4)]
    [Key("toolId")]
    public string ToolId { get; set; } = "";

    [Id(5)]
    [Key("isError")]
    public bool IsError { get; set; }

    [Id(6)]
    [Key("result")]
    public string Result { get; set; } = string.Empty;

    [Id(7)]
    [Key("errorMessage")]
    public string? ErrorMessage { get; set; }

    /// <summary>
    /// This has no Orleans Id and Entity Framework skips it, while JSON omits it when it is null.
    /// </summary>
    [NotMapped]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    [Key("toolCall")]
    [field: NonSerialized]
    public ToolCallEnvelope? ToolCall { get; set; }

    public ToolResultContentBlock WithToolCall(ToolCallEnvelope toolCall)
    {
        // Null is rejected before cloning, so this method never gives a clone a null envelope.
        ArgumentNullException.ThrowIfNull(toolCall);

        // MemberwiseClone makes a shallow copy, so the caller's block keeps its earlier ToolCall.
        var clone = (ToolResultContentBlock)MemberwiseClone();
        clone.ToolCall = toolCall;
        return clone;
    }

    protected override ContentBlockType GetBlockType() => ContentBlockType.ToolResult;
}
