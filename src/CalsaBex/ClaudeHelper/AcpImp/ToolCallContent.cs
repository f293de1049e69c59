/*
 * Models what a tool call reports as a record hierarchy keyed by a "type" string: a plain content
 * block, a file diff or a terminal reference. The converter maps the "type" value to a subtype.
 * For a value it does not know, it builds a bare base record that keeps the string.
 */
using System.Text.Json.Serialization;

namespace CalsaBex.ClaudeHelper.AcpImp;

/// <summary>
/// Content a tool call produced, told apart by its "type".
/// </summary>
[JsonConverter(typeof(ToolCallContentJsonConverter))]
public record ToolCallContent
{
    /// <summary>
    /// Virtual so that each subtype overrides it with a fixed default, and a record created in code
    /// carries the right discriminator without setting it.
    /// </summary>
    [JsonPropertyName("type")]
    public virtual string Type { get; init; } = string.Empty;
}

public record ContentToolCallContent : ToolCallContent
{
    [JsonPropertyName("type")]
    public override string Type { get; init; } = "content";

    [JsonPropertyName("content")]
    public ContentBlock? Content { get; init; }
}

public record DiffToolCallContent : ToolCallContent
{
    [JsonPropertyName("type")]
    public override string Type { get; init; } = "diff";

    [JsonPropertyName("path")]
    public string Path { get; init; } = string.Empty;

    /// <summary>
    /// May be null, unlike NewText, which defaults to an empty string.
    /// </summary>
    [JsonPropertyName("oldText")]
    public string? OldText { get; init; }

    [JsonPropertyName("newText")]
    public string NewText { get; init; } = string.Empty;
}

public record TerminalToolCallContent : ToolCallContent
{
    [JsonPropertyName("type")]
    public override string Type { get; init; } = "terminal";

    [JsonPropertyName("terminalId")]
    public string TerminalId { get; init; } = string.Empty;
}

internal sealed class ToolCallContentJsonConverter : AcpDiscriminatedJsonConverter<ToolCallContent>
{
    protected override string DiscriminatorPropertyName => "type";

    /// <summary>
    /// Values must match exactly, including case; any other string, or a missing one, gives null.
    /// </summary>
    protected override Type? ResolveType(string? discriminator) => discriminator switch
    {
        "content" => typeof(ContentToolCallContent),
        "diff" => typeof(DiffToolCallContent),
        "terminal" => typeof(TerminalToolCallContent),
        _ => null
    };

    /// <summary>
    /// Keeps the unrecognized discriminator in Type, or an empty string when it is null.
    /// </summary>
    protected override ToolCallContent CreateUnknown(string? discriminator) => new() { Type = discriminator ?? string.Empty };
}
