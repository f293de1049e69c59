using System.Text.Json.Serialization;
using Orleans;

namespace CalsaBex.Models;

/// <summary>
/// One file of an OpenSpec change: where it is, what kind it is, whether it exists or was
/// archived, and for a tasks file the checkbox progress.
/// </summary>
[GenerateSerializer]
[MessagePack.MessagePackObject]
public sealed class OpenSpecFileInfo
{
    [Id(0)] [JsonPropertyName("fileName")] [MessagePack.Key("fileName")] public string FileName { get; set; } = string.Empty;
    [Id(1)] [JsonPropertyName("relativePath")] [MessagePack.Key("relativePath")] public string RelativePath { get; set; } = string.Empty;
    [Id(2)] [JsonPropertyName("exists")] [MessagePack.Key("exists")] public bool Exists { get; set; }
    [Id(3)] [JsonPropertyName("fileType")] [MessagePack.Key("fileType")] public string FileType { get; set; } = string.Empty;
    [Id(4)] [JsonPropertyName("isRequired")] [MessagePack.Key("isRequired")] public bool IsRequired { get; set; }
    [Id(5)] [JsonPropertyName("isArchived")] [MessagePack.Key("isArchived")] public bool IsArchived { get; set; }
    [Id(6)] [JsonPropertyName("archivedDate")] [MessagePack.Key("archivedDate")] public DateTime? ArchivedDate { get; set; }
    [Id(7)] [JsonPropertyName("taskProgress")] [MessagePack.Key("taskProgress")] public OpenSpecTaskProgress? TaskProgress { get; set; }
}

/// <summary>
/// Checked and total checkbox items of a tasks file.
/// </summary>
[GenerateSerializer]
[MessagePack.MessagePackObject]
public sealed class OpenSpecTaskProgress
{
    [Id(0)] [JsonPropertyName("completed")] [MessagePack.Key("completed")] public int Completed { get; set; }
    [Id(1)] [JsonPropertyName("total")] [MessagePack.Key("total")] public int Total { get; set; }
}
