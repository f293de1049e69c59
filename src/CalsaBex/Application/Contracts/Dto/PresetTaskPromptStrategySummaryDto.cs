/*
 * Summarizes a prompt strategy: its type, default and supported locales, the selectors for
 * choosing a variant, the variants and an optional fallback variant id.
 */
using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class PresetTaskPromptStrategySummaryDto
{
    [Id(0)] public string Type { get; set; } = string.Empty;
    [Id(1)] public string DefaultLocale { get; set; } = string.Empty;
    [Id(2)] public List<string> SupportedLocales { get; set; } = [];
    [Id(3)] public List<string> Selectors { get; set; } = [];
    [Id(4)] public List<PresetTaskPromptVariantSummaryDto> Variants { get; set; } = [];
    [Id(5)] public string? FallbackVariantId { get; set; }
}
