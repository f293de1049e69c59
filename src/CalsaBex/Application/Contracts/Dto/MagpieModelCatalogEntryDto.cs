/*
 * Describes one model in a Magpie catalog: its limits, capability fields, reasoning levels, and
 * two flags for whether it was listed and whether a request was verified.
 */
using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class MagpieModelCatalogEntryDto
{
    [Id(0)] public string Id { get; set; } = string.Empty;
    [Id(1)] public string DisplayName { get; set; } = string.Empty;
    [Id(2)] public int? ContextLength { get; set; }
    [Id(3)] public int? MaxOutputTokens { get; set; }
    /// <summary>
    /// ImageInput, ToolCalling and Reasoning are strings rather than booleans, so each can hold
    /// more than two states.
    /// </summary>
    [Id(4)] public string ImageInput { get; set; } = string.Empty;
    [Id(5)] public string ToolCalling { get; set; } = string.Empty;
    [Id(6)] public List<string> ReasoningLevels { get; set; } = [];
    [Id(7)] public bool Listed { get; set; }
    [Id(8)] public bool RequestVerified { get; set; }
    [Id(9)] public string Reasoning { get; set; } = string.Empty;
}
