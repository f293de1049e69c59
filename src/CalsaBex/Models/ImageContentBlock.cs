using MessagePack;
using Orleans;
using KeyAttribute = MessagePack.KeyAttribute;

namespace CalsaBex.Models;

/// <summary>
/// An image in a message: its source (URL or data), media type and optional size and alt text.
/// </summary>
[MessagePackObject]
[GenerateSerializer]
[Alias("PCode.Models.ImageContentBlock")]
public class ImageContentBlock : MessageContentBlock
{
    [Id(4)] [Key("source")] public string Source { get; set; } = "";
    [Id(5)] [Key("mediaType")] public string MediaType { get; set; } = "";
    [Id(6)] [Key("detail")] public string? Detail { get; set; }
    [Id(7)] [Key("width")] public int? Width { get; set; }
    [Id(8)] [Key("height")] public int? Height { get; set; }
    [Id(9)] [Key("altText")] public string? AltText { get; set; }

    protected override ContentBlockType GetBlockType() => ContentBlockType.Image;
}
