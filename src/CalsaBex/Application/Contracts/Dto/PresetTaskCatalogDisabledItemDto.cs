/*
 * A preset task that is not available, with its id, group, source kind, status, optional plugin
 * root and diagnostics. Its first three Ids match the same members of PresetTaskCatalogItemDto.
 */
using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class PresetTaskCatalogDisabledItemDto
{
    [Id(0)] public string Id { get; set; } = string.Empty;
    [Id(1)] public string GroupId { get; set; } = string.Empty;
    [Id(2)] public string SourceKind { get; set; } = string.Empty;
    [Id(3)] public string Status { get; set; } = string.Empty;
    [Id(4)] public string? PluginRootPath { get; set; }
    [Id(5)] public List<PresetTaskPluginDiagnosticDto> Diagnostics { get; set; } = [];
}
