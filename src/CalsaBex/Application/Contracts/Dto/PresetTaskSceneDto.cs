/*
 * Holds scene data per provider: a default scene key and registrations, each with optional plain
 * title and summary, per-locale dictionaries and an integer background image slot.
 */
using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.Dto;

/// <summary>
/// The scenes a preset task registers with a scene provider, localized for the catalog.
/// </summary>
[GenerateSerializer]
public class PresetTaskSceneDto
{
    [Id(0)] public string Provider { get; set; } = string.Empty;
    [Id(1)] public string DefaultSceneKey { get; set; } = string.Empty;
    [Id(2)] public List<PresetTaskSceneRegistrationDto> Registrations { get; set; } = [];
}

/// <summary>
/// Unlike PresetTaskSchemaSceneRegistrationDto, Title and Summary are nullable here and localized
/// texts live in the two dictionaries keyed by locale string.
/// </summary>
[GenerateSerializer]
public class PresetTaskSceneRegistrationDto
{
    [Id(0)] public string SceneKey { get; set; } = string.Empty;
    [Id(1)] public string? Title { get; set; }
    [Id(2)] public string? Summary { get; set; }
    [Id(3)] public Dictionary<string, string> TitleByLocale { get; set; } = new();
    [Id(4)] public Dictionary<string, string> SummaryByLocale { get; set; } = new();
    [Id(5)] public int BackgroundImageSlot { get; set; }
}
