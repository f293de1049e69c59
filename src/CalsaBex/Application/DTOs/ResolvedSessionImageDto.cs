using System;

namespace CalsaBex.Application.DTOs;

/// <summary>
/// A session image reference resolved to its stored file; StoragePath is the file on disk.
/// </summary>
[GenerateSerializer]
public class ResolvedSessionImageDto
{
    [Id(0)] public string SessionId { get; set; } = string.Empty;
    [Id(1)] public string ImageId { get; set; } = string.Empty;
    [Id(2)] public string CalreroImageUrl { get; set; } = string.Empty;
    [Id(3)] public string? PreviewUrl { get; set; }
    [Id(4)] public string? FileName { get; set; }
    [Id(5)] public long? FileSize { get; set; }
    [Id(6)] public string? ContentType { get; set; }
    [Id(7)] public string StoragePath { get; set; } = string.Empty;
    [Id(8)] public DateTime? UploadedAt { get; set; }
}
