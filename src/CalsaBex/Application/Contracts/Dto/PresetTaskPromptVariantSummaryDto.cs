/*
 * A prompt variant id with its match rules, each key mapping to a list of values.
 */
using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class PresetTaskPromptVariantSummaryDto
{
    [Id(0)] public string Id { get; set; } = string.Empty;
    [Id(1)] public Dictionary<string, List<string>> Match { get; set; } = new();
}
