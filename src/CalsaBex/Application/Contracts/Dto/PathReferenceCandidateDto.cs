/*
 * One path reference candidate: its source, the entity and optional project it belongs to, display
 * text, physical path, subtitle and extra metadata.
 */
using System.Collections.Generic;
using CalsaBex.Models;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class PathReferenceCandidateDto
{
    [Id(0)] public string Id { get; set; } = string.Empty;
    [Id(1)] public string Source { get; set; } = string.Empty;
    [Id(2)] public string EntityId { get; set; } = string.Empty;
    [Id(3)] public Guid? ProjectId { get; set; }
    [Id(4)] public string DisplayValue { get; set; } = string.Empty;
    [Id(5)] public string PhysicalPath { get; set; } = string.Empty;
    [Id(6)] public string Subtitle { get; set; } = string.Empty;
    [Id(7)] public string? Description { get; set; }
    /// <summary>
    /// Created without a comparer, so metadata keys are matched ordinally and case-sensitively.
    /// </summary>
    [Id(8)] public Dictionary<string, string> Metadata { get; set; } = new();
}
