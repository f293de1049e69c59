/*
 * Models ACP content blocks as a record hierarchy whose "type" property picks the subtype. When
 * JSON is read, the converter reads "type" and deserializes into the text, image or resource-link
 * record. Any other value, or a missing one, gives a plain ContentBlock whose Type keeps the
 * received string (empty when absent), so unrecognised blocks survive. Each subtype defaults Type
 * to its own tag, so a block built in code serializes with the right discriminator without setting
 * it.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace CalsaBex.ClaudeHelper.AcpImp;

/// <summary>
/// A piece of prompt or message content (ACP "ContentBlock"), told apart by its "type".
/// </summary>
[JsonConverter(typeof(ContentBlockJsonConverter))]
public record ContentBlock
{
    [JsonPropertyName("type")]
    public virtual string Type { get; init; } = string.Empty;

    /// <summary>
    /// The "_meta" object is kept as raw JSON and left out of the output when null.
    /// </summary>
    [JsonPropertyName("_meta")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public JsonElement? Meta { get; init; }
}

public record TextContentBlock : ContentBlock
{
    [JsonPropertyName("type")]
    public override string Type { get; init; } = "text";

    [JsonPropertyName("text")]
    public string Text { get; init; } = string.Empty;
}

public record ImageContentBlock : ContentBlock
{
    [JsonPropertyName("type")]
    public override string Type { get; init; } = "image";

    [JsonPropertyName("data")]
    public string Data { get; init; } = string.Empty;

    [JsonPropertyName("mimeType")]
    public string MimeType { get; init; } = string.Empty;

    [JsonPropertyName("uri")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? Uri { get; init; }
}

public record ResourceLinkContentBlock : ContentBlock
{
    [JsonPropertyName("type")]
    public override string Type { get; init; } = "resource_link";

    [JsonPropertyName("uri")]
    public string Uri { get; init; } = string.Empty;

    [JsonPropertyName("name")]
    public string? Name { get; init; }
}

internal sealed class ContentBlockJsonConverter : AcpDiscriminatedJsonConverter<ContentBlock>
{
    protected override string DiscriminatorPropertyName => "type";

    /// <summary>
    /// Matching is exact and case-sensitive, so "Text" falls to the unknown branch.
    /// </summary>
    protected override Type? ResolveType(string? discriminator) => discriminator switch
    {
        "text" => typeof(TextContentBlock),
        "image" => typeof(ImageContentBlock),
        "resource_link" => typeof(ResourceLinkContentBlock),
        _ => null
    };

    protected override ContentBlock CreateUnknown(string? discriminator) => new() { Type = discriminator ?? string.Empty };
}
