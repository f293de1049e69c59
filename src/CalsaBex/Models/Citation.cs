using MessagePack;
using Orleans;
using KeyAttribute = MessagePack.KeyAttribute;

namespace CalsaBex.Models;

/// <summary>
/// A source cited by a text or document block; extra fields travel as JSON in MetadataJson.
/// </summary>
[MessagePackObject]
[GenerateSerializer]
[Alias("PCode.Models.Citation")]
public class Citation
{
    [Id(0)] [Key("id")] public string Id { get; set; } = Guid.NewGuid().ToString();
    [Id(1)] [Key("type")] public string Type { get; set; } = "";
    [Id(2)] [Key("title")] public string? Title { get; set; }
    [Id(3)] [Key("url")] public string? Url { get; set; }
    [Id(4)] [Key("metadataJson")] public string? MetadataJson { get; set; }
}
