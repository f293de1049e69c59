/*
 * Status of the loaded model catalog: its source and version, an optional publish time, the load
 * time, a stale flag and the last error if any.
 */
using System;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class ModelCatalogStatusDto
{
    [Id(0)] public string Source { get; set; } = string.Empty;
    [Id(1)] public string Version { get; set; } = string.Empty;
    [Id(2)] public DateTimeOffset? PublishedAt { get; set; }
    [Id(3)] public DateTimeOffset LoadedAt { get; set; }
    [Id(4)] public bool IsStale { get; set; }
    [Id(5)] public string? LastError { get; set; }
}
