using System;
using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.Dto;

/// <summary>
/// A path mentioned in a message: Start and End mark the mention in the text, Source names what it
/// points at (project, vault, proposal session or custom), and PhysicalPath is the resolved path.
/// </summary>
[GenerateSerializer]
public class PathReferenceDto
{
    [Id(0)] public string Id { get; set; } = string.Empty;
    [Id(1)] public string Source { get; set; } = string.Empty;
    [Id(2)] public string DisplayValue { get; set; } = string.Empty;
    [Id(3)] public string PhysicalPath { get; set; } = string.Empty;
    [Id(4)] public int Start { get; set; }
    [Id(5)] public int End { get; set; }
    [Id(6)] public string? EntityId { get; set; }
    [Id(7)] public Guid? ProjectId { get; set; }
    [Id(8)] public Dictionary<string, string>? Metadata { get; set; }
}
