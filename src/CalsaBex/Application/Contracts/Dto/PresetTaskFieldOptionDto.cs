/*
 * One selectable option: the stored Value and the Label shown for it.
 */
namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class PresetTaskFieldOptionDto
{
    [Id(0)] public string Value { get; set; } = string.Empty;
    [Id(1)] public string Label { get; set; } = string.Empty;
}
