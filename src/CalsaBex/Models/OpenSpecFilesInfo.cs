using System.Text.Json.Serialization;
using Orleans;

namespace CalsaBex.Models;

/// <summary>
/// Aggregate payload describing a listing of OpenSpec files.
/// </summary>
[GenerateSerializer]
[MessagePack.MessagePackObject]
public sealed class OpenSpecFilesInfo
{
    /// <summary>
    /// Orleans matches fields by Id, so renumbering breaks exchange between nodes running different
    /// builds.
    /// </summary>
    [Id(0)]
    [JsonPropertyName("basePath")]
    [MessagePack.Key("basePath")]
    public string BasePath { get; set; } = string.Empty;

    [Id(1)]
    [JsonPropertyName("files")]
    [MessagePack.Key("files")]
    public List<OpenSpecFileInfo> Files { get; set; } = new();
}
