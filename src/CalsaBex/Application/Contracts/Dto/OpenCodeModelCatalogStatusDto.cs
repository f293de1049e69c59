/*
 * State of the OpenCode model catalog: its entries, last attempt and success times, a stale flag,
 * the source, the last error and the refresh duration.
 */
using System;
using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class OpenCodeModelCatalogStatusDto
{
    [Id(0)] public List<OpenCodeModelCatalogEntryDto> Entries { get; set; } = [];
    [Id(1)] public DateTime? LastAttemptedAt { get; set; }
    [Id(2)] public DateTime? LastSuccessfulRefreshAt { get; set; }
    [Id(3)] public bool IsStale { get; set; }
    [Id(4)] public string Source { get; set; } = string.Empty;
    [Id(5)] public string? LastError { get; set; }
    [Id(6)] public int? RefreshDurationMs { get; set; }
}
