/*
 * Serializable response for the community gallery index. It carries a success flag, schema
 * version, generation and retrieval times, a staleness flag, publisher and source, task entries,
 * error text and reason, and diagnostics.
 */
using System;
using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class CommunityGalleryIndexResponseDto
{
    [Id(0)] public bool Succeeded { get; set; }
    [Id(1)] public int SchemaVersion { get; set; }
    [Id(2)] public DateTimeOffset? GeneratedAt { get; set; }
    [Id(3)] public DateTimeOffset? RetrievedAt { get; set; }
    [Id(4)] public bool Stale { get; set; }
    [Id(5)] public string? Publisher { get; set; }
    [Id(6)] public string? Source { get; set; }
    [Id(7)] public List<CommunityGalleryTaskDto> Tasks { get; set; } = [];
    [Id(8)] public string? Error { get; set; }
    [Id(9)] public string? ErrorReason { get; set; }
    [Id(10)] public List<PresetTaskPluginDiagnosticDto> Diagnostics { get; set; } = [];
}
