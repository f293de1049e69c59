/*
 * Maps one task input onto a prompt parameter and a metadata key, with alias names, a required
 * flag, the producer that supplies it, its value type and a transform name.
 */
using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class PresetTaskInputBindingDto
{
    [Id(0)] public string Input { get; set; } = string.Empty;
    [Id(1)] public string PromptParameter { get; set; } = string.Empty;
    [Id(2)] public string MetadataKey { get; set; } = string.Empty;
    [Id(3)] public List<string> Aliases { get; set; } = [];
    [Id(4)] public bool Required { get; set; }
    [Id(5)] public string Producer { get; set; } = string.Empty;
    [Id(6)] public string ValueType { get; set; } = string.Empty;
    [Id(7)] public string Transform { get; set; } = string.Empty;
}
