/*
 * Reports one executor's Magpie model catalog: connection, catalog, install, enablement and
 * selection states as strings, the catalog entries, and refresh timing and failure details.
 */
using System;
using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class MagpieModelCatalogDto
{
    [Id(0)] public string ExecutorId { get; set; } = string.Empty;
    [Id(1)] public bool Supported { get; set; }
    [Id(2)] public string ConnectionStatus { get; set; } = string.Empty;
    [Id(3)] public string CatalogState { get; set; } = string.Empty;
    [Id(4)] public string? BaseUrl { get; set; }
    [Id(5)] public string? MagpieAgentId { get; set; }
    [Id(6)] public List<MagpieModelCatalogEntryDto> Entries { get; set; } = [];
    /// <summary>
    /// These timestamps are DateTimeOffset, whereas OpenCodeModelCatalogStatusDto uses DateTime;
    /// both refresh times here may be null.
    /// </summary>
    [Id(7)] public DateTimeOffset? LastAttemptedAtUtc { get; set; }
    [Id(8)] public DateTimeOffset? LastSuccessfulRefreshAtUtc { get; set; }
    /// <summary>
    /// IsStale has its own StaleReason, and the failure kind and description are separate nullable
    /// strings.
    /// </summary>
    [Id(9)] public bool IsStale { get; set; }
    [Id(10)] public string? StaleReason { get; set; }
    [Id(11)] public string? LastFailureKind { get; set; }
    [Id(12)] public string? LastFailureDescription { get; set; }
    [Id(13)] public int? RefreshDurationMs { get; set; }
    [Id(14)] public string CliInstallState { get; set; } = string.Empty;
    [Id(15)] public bool ReadyToLaunch { get; set; }
    [Id(16)] public string CatalogSource { get; set; } = string.Empty;
    [Id(17)] public string UpstreamEnablement { get; set; } = string.Empty;
    [Id(18)] public string SelectionState { get; set; } = string.Empty;
    [Id(19)] public string? SelectedModelId { get; set; }
}
