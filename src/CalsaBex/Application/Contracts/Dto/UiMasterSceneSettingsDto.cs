/*
 * Orleans-serializable scene settings that name an optional captain hero and any support heroes,
 * with support ids and names held in separate lists that default to empty.
 */
using System;
using System.Collections.Generic;
using Orleans;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
[Alias("CalsaBex.Application.Contracts.Dto.UiMasterSceneSettingsDto")]
public class UiMasterSceneSettingsDto
{
    [Id(0)] public int Version { get; set; }
    [Id(1)] public string SceneKey { get; set; } = string.Empty;
    [Id(2)] public string? CaptainHeroId { get; set; }
    [Id(3)] public string? CaptainHeroName { get; set; }
    [Id(4)] public List<string> SupportHeroIds { get; set; } = new();
    [Id(5)] public List<string> SupportHeroNames { get; set; } = new();
}
