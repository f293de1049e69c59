/*
 * The editable standard words document of one project: schema version, project id and root, load
 * time, nested editable groups, sources, user overlay summaries, statistics, a source version and
 * diagnostics.
 */
using System;
using System.Collections.Generic;
using CalsaBex.Models;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class ProjectStandardWordsManagementDocumentDto
{
    [Id(0)] public string SchemaVersion { get; set; } = string.Empty;
    [Id(1)] public Guid ProjectId { get; set; }
    [Id(2)] public string ProjectRoot { get; set; } = string.Empty;
    [Id(3)] public DateTimeOffset LoadedAt { get; set; }
    [Id(4)] public List<ProjectStandardWordsEditableGroupDto> Groups { get; set; } = [];
    [Id(5)] public List<ProjectStandardWordSourceDto> Sources { get; set; } = [];
    [Id(6)] public List<ProjectStandardWordsOverlaySummaryDto> UserOverlaySummaries { get; set; } = [];
    [Id(7)] public ProjectStandardWordsStatisticsDto Statistics { get; set; } = new();
    /// <summary>
    /// Carries the path, existence, last write time and Signature string of the source this
    /// document was read from.
    /// </summary>
    [Id(8)] public ProjectStandardWordsSourceVersionDto SourceVersion { get; set; }
    [Id(9)] public List<ProjectStandardWordsDiagnosticDto> Diagnostics { get; set; } = [];
}
