/*
 * Returns the preview of one vault file: vault and file identity, size, optional modification
 * time, whether preview is supported, status, error code and message, and the optional content.
 */
using System;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public record VaultFilePreviewResponseDto
{
    [Id(0)] public string VaultId { get; set; } = string.Empty;
    [Id(1)] public string VaultName { get; set; } = string.Empty;
    [Id(2)] public string PhysicalPath { get; set; } = string.Empty;
    [Id(3)] public string RelativePath { get; set; } = string.Empty;
    [Id(4)] public string FileName { get; set; } = string.Empty;
    [Id(5)] public string Extension { get; set; } = string.Empty;
    [Id(6)] public long SizeBytes { get; set; }
    [Id(7)] public DateTime? LastModifiedUtc { get; set; }
    [Id(8)] public bool PreviewSupported { get; set; }
    [Id(9)] public string Status { get; set; } = string.Empty;
    [Id(10)] public string ErrorCode { get; set; } = string.Empty;
    [Id(11)] public string Message { get; set; } = string.Empty;
    [Id(12)] public string? Content { get; set; }
}
