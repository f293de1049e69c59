/*
 * Extra settings for a panel field's component: the target selection it reads, texts for its empty
 * and required states, two output selection flags, and fixed options.
 */
using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class PresetTaskFieldComponentPropsDto
{
    [Id(0)] public string TargetSelectionId { get; set; } = string.Empty;
    [Id(1)] public string? EmptyText { get; set; }
    [Id(2)] public bool AllowOutputSelection { get; set; }
    [Id(3)] public bool RequireOutputSelection { get; set; }
    [Id(4)] public string? EmptyTitle { get; set; }
    [Id(5)] public string? EmptyDescription { get; set; }
    [Id(6)] public string? RequiredMessage { get; set; }
    [Id(7)] public List<PresetTaskFieldOptionDto> Options { get; set; } = [];
}
