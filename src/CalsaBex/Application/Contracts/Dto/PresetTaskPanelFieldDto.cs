/*
 * Describes one field of a preset task panel: how it renders, its input and value types, label,
 * hint and placeholder texts, whether it is required, an optional output, its selection mode and
 * component settings.
 */
namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class PresetTaskPanelFieldDto
{
    [Id(0)] public string Id { get; set; } = string.Empty;
    [Id(1)] public string Renderer { get; set; } = string.Empty;
    [Id(2)] public string InputType { get; set; } = string.Empty;
    [Id(3)] public string ValueType { get; set; } = string.Empty;
    [Id(4)] public string Label { get; set; } = string.Empty;
    [Id(5)] public string? Hint { get; set; }
    [Id(6)] public string? Placeholder { get; set; }
    [Id(7)] public bool Required { get; set; }
    [Id(8)] public string? Output { get; set; }
    [Id(9)] public string SelectionMode { get; set; } = string.Empty;
    [Id(10)] public PresetTaskFieldComponentPropsDto ComponentProps { get; set; }
}
