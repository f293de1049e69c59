/*
 * Describes one uploaded session background image: its id, full and preview URLs, original file
 * name, content type, file size, pixel width and height, and upload time.
 */
using System;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class SessionBackgroundImageDto
{
    [Id(0)] public string ImageId { get; set; } = string.Empty;
    [Id(1)] public string Url { get; set; } = string.Empty;
    [Id(2)] public string PreviewUrl { get; set; } = string.Empty;
    [Id(3)] public string OriginalFileName { get; set; } = string.Empty;
    [Id(4)] public string ContentType { get; set; } = string.Empty;
    [Id(5)] public long FileSize { get; set; }
    [Id(6)] public int Width { get; set; }
    [Id(7)] public int Height { get; set; }
    [Id(8)] public DateTime UploadedAt { get; set; }
}
