/*
 * A panel section with an id, a layout name and its fields in list order.
 */
using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class PresetTaskPanelSectionDto
{
    [Id(0)] public string Id { get; set; } = string.Empty;
    [Id(1)] public string Layout { get; set; } = string.Empty;
    [Id(2)] public List<PresetTaskPanelFieldDto> Fields { get; set; } = [];
}
