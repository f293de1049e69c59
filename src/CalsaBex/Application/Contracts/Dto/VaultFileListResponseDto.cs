/*
 * Returns one vault's file listing: the vault's id, name and path, a status, a truncation flag
 * with the total file count, the entries, and an error code and message that default to empty.
 */
using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class VaultFileListResponseDto
{
    [Id(0)] public string VaultId { get; set; } = string.Empty;
    [Id(1)] public string VaultName { get; set; } = string.Empty;
    [Id(2)] public string PhysicalPath { get; set; } = string.Empty;
    [Id(3)] public string Status { get; set; } = string.Empty;
    [Id(4)] public bool IsTruncated { get; set; }
    [Id(5)] public int TotalFileCount { get; set; }
    [Id(6)] public List<VaultFileEntryDto> Items { get; set; } = [];
    [Id(7)] public string ErrorCode { get; set; } = string.Empty;
    [Id(8)] public string Message { get; set; } = string.Empty;
}
