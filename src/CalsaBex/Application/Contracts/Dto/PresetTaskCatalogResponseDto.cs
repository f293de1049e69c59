/*
 * The preset task catalog: usable items and disabled items in two lists, both empty by default.
 */
using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class PresetTaskCatalogResponseDto
{
    [Id(0)] public List<PresetTaskCatalogItemDto> Items { get; set; } = [];
    [Id(1)] public List<PresetTaskCatalogDisabledItemDto> DisabledItems { get; set; } = [];
}
