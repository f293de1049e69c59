/*
 * Returns what an image upload produced: image and session ids, the Calrero image URL, the preview
 * URL and the image URL, with file name, size, content type and an optional upload time.
 */
using System;
using CalsaBex.Models;

namespace CalsaBex.Application.DTOs;

[GenerateSerializer]
public class ImageUploadResponseDto
{
    [Id(0)] public string ImageId { get; set; } = string.Empty;
    [Id(1)] public string SessionId { get; set; } = string.Empty;
    [Id(2)] public string CalreroImageUrl { get; set; } = string.Empty;
    [Id(3)] public string PreviewUrl { get; set; } = string.Empty;
    [Id(4)] public string FileName { get; set; } = string.Empty;
    [Id(5)] public long FileSize { get; set; }
    [Id(6)] public string ContentType { get; set; } = string.Empty;
    [Id(7)] public DateTime? UploadedAt { get; set; }
    [Id(8)] public string ImageUrl { get; set; } = string.Empty;
}
