/*
 * Describes one file or folder in a vault listing: its path relative to the vault, name, optional
 * extension, size, modification time and whether a preview is offered.
 */
using System;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class VaultFileEntryDto
{
    [Id(0)] public string RelativePath { get; set; } = string.Empty;
    [Id(1)] public string FileName { get; set; } = string.Empty;
    [Id(2)] public bool IsDirectory { get; set; }
    [Id(3)] public string? Extension { get; set; }
    [Id(4)] public long SizeBytes { get; set; }
    [Id(5)] public DateTimeOffset LastModifiedUtc { get; set; }
    [Id(6)] public bool PreviewSupported { get; set; }
}
