using MessagePack;
using Orleans;
using KeyAttribute = MessagePack.KeyAttribute;

namespace CalsaBex.Models;

/// <summary>
/// A document attached to a message, with the text extracted from it and its citations.
/// </summary>
[MessagePackObject]
[GenerateSerializer]
[Alias("PCode.Models.DocumentContentBlock")]
public class DocumentContentBlock : MessageContentBlock
{
    [Id(4)] [Key("source")] public string Source { get; set; } = "";
    [Id(5)] [Key("title")] public string? Title { get; set; }
    [Id(6)] [Key("mediaType")] public string MediaType { get; set; } = "";
    [Id(7)] [Key("citations")] public List<Citation>? Citations { get; set; }
    [Id(8)] [Key("extractedText")] public string? ExtractedText { get; set; }
    [Id(9)] [Key("size")] public long? Size { get; set; }

    protected override ContentBlockType GetBlockType() => ContentBlockType.Document;
}
