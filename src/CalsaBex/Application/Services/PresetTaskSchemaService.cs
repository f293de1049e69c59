/*
 * Immutable positional records describing preset task schema aliases, scene registrations and
 * request shape; instances compare by value.
 */
namespace CalsaBex.Application.Services;

public sealed record PresetTaskSchemaAlias(
    string Key,
    bool Deprecated);

public sealed record PresetTaskSchemaScenes(
    string Provider,
    string DefaultSceneKey,
    IReadOnlyList<PresetTaskSchemaSceneRegistration> Registrations);

public sealed record PresetTaskSchemaSceneRegistration(
    string SceneKey,
    string Title,
    string Summary,
    int BackgroundImageSlot);

/// <summary>
/// Record equality compares RequiredFields by list reference, not element by element, so equal
/// contents in separate lists make requests unequal.
/// </summary>
public sealed record PresetTaskSchemaRequest(
    string Method,
    string Path,
    string PresetTaskIdField,
    string LocaleField,
    IReadOnlyList<string> RequiredFields);
