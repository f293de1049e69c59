/*
 * Describes the scenario settings an optimization run uses. They are identified by script, hero,
 * roster and stage keys, plus free-form string extension fields.
 */
using System.Collections.Generic;
using Orleans;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class ProposalOptimizationScenarioSettingsDto
{
    [Id(0)] public string ScriptKey { get; set; }
    [Id(1)] public string SelectedHeroId { get; set; }
    [Id(2)] public string CaptainHeroId { get; set; }
    [Id(3)] public string RosterId { get; set; }
    /// <summary>
    /// Starts empty, so missing extensions read as an empty map.
    /// </summary>
    [Id(4)] public Dictionary<string, string> ExtensionFields { get; set; } = new();
    [Id(5)] public string StageKey { get; set; }
    [Id(6)] public string SelectionSource { get; set; }
}
