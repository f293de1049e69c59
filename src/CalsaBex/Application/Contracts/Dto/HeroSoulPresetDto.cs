/*
 * A soul preset listed in the system settings, with label and summary keys, an optional Soul text
 * and a SortOrder integer.
 */
namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class HeroSoulPresetDto
{
    [Id(0)] public string Id { get; set; } = string.Empty;
    [Id(1)] public string LabelKey { get; set; } = string.Empty;
    [Id(2)] public string SummaryKey { get; set; } = string.Empty;
    [Id(3)] public string? Soul { get; set; }
    [Id(4)] public int SortOrder { get; set; }
}
