/*
 * Describes the commands offered for one parameter, with the groups they are listed under and a
 * selection mode.
 */
using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class PresetTaskCommandCatalogDto
{
    /// <summary>
    /// Orleans matches fields by these Id numbers, so renumbering or reusing one breaks data
    /// serialized earlier.
    /// </summary>
    [Id(0)] public string ParameterId { get; set; } = string.Empty;
    [Id(1)] public string SelectionMode { get; set; } = string.Empty;
    [Id(2)] public List<PresetTaskCommandGroupDto> Groups { get; set; } = [];
    [Id(3)] public List<PresetTaskCommandDto> Commands { get; set; } = [];
}
