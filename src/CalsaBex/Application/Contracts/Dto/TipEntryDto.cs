using System;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;
using Orleans;

namespace CalsaBex.Application.Contracts.Dto;

/// <summary>
/// Single tip entry within a per-locale tips file.
/// </summary>
[GenerateSerializer]
public class TipEntryDto
{
    /// <summary>
    /// Stable identifier.
    /// </summary>
    [Id(0)]
    public string Id { get; set; }

    /// <summary>
    /// The tip text the user sees.
    /// </summary>
    [Id(1)]
    public string Text { get; set; }

    /// <summary>
    /// Optional category for grouping.
    /// </summary>
    [Id(2)]
    public string Category { get; set; }
}
