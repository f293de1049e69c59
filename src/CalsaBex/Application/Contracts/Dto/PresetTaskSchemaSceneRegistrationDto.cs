/*
 * A scene as declared in a schema, with one title and summary string and a background image slot
 * number.
 */
namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class PresetTaskSchemaSceneRegistrationDto
{
    [Id(0)] public string SceneKey { get; set; } = string.Empty;
    [Id(1)] public string Title { get; set; } = string.Empty;
    [Id(2)] public string Summary { get; set; } = string.Empty;
    [Id(3)] public int BackgroundImageSlot { get; set; }
}
