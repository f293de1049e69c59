/*
 * Describes one stored image of a session: image and session ids, file name, size, content type,
 * preview URL and an optional upload time.
 */
using System;

namespace CalsaBex.Application.DTOs;

[GenerateSerializer]
public class ImageInfoDto
{
    [Id(0)] public string ImageId { get; set; } = string.Empty;
    [Id(1)] public string SessionId { get; set; } = string.Empty;
    [Id(2)] public string FileName { get; set; } = string.Empty;
    [Id(3)] public long FileSize { get; set; }
    [Id(4)] public string ContentType { get; set; } = string.Empty;
    [Id(5)] public string PreviewUrl { get; set; } = string.Empty;
    [Id(6)] public DateTime? UploadedAt { get; set; }
}
