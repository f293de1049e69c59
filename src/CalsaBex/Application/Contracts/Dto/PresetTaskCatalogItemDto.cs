/*
 * Describes one available preset task: identity and version, display texts and labels, target,
 * hero override and sort settings, supported locales, and nested records for agents,
 * compatibility, inputs, panel sections, commands, target selections, requirements, prompt
 * strategy, execution and an optional scene.
 */
using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class PresetTaskCatalogItemDto
{
    [Id(0)] public string Id { get; set; } = string.Empty;
    [Id(1)] public string GroupId { get; set; } = string.Empty;
    [Id(2)] public string SourceKind { get; set; } = string.Empty;
    [Id(3)] public string Version { get; set; } = string.Empty;
    [Id(4)] public string? Icon { get; set; }
    [Id(5)] public string DisplayName { get; set; } = string.Empty;
    [Id(6)] public string Title { get; set; } = string.Empty;
    [Id(7)] public string? Description { get; set; }
    [Id(8)] public string DefaultTitle { get; set; } = string.Empty;
    [Id(9)] public string SubmitLabel { get; set; } = string.Empty;
    [Id(10)] public string SubmittingLabel { get; set; } = string.Empty;
    [Id(11)] public string DefaultTargetType { get; set; } = string.Empty;
    [Id(12)] public bool AllowHeroOverride { get; set; }
    [Id(13)] public int SortOrder { get; set; }
    [Id(14)] public List<string> SupportedLocales { get; set; } = [];
    /// <summary>
    /// AgentRequirement, CommandCatalog, PromptStrategy and Execution have no initializer, so each
    /// is null on a new instance even though none is declared nullable.
    /// </summary>
    [Id(15)] public PresetTaskAgentRequirementDto AgentRequirement { get; set; }
    [Id(16)] public List<PresetTaskCompatibilityDto> Compatibility { get; set; } = [];
    [Id(17)] public List<PresetTaskInputBindingDto> InputBindings { get; set; } = [];
    [Id(18)] public List<PresetTaskPanelSectionDto> Sections { get; set; } = [];
    [Id(19)] public PresetTaskCommandCatalogDto CommandCatalog { get; set; }
    [Id(20)] public List<PresetTaskTargetSelectionDto> TargetSelections { get; set; } = [];
    [Id(21)] public List<PresetTaskRequirementDto> Requirements { get; set; } = [];
    [Id(22)] public PresetTaskPromptStrategySummaryDto PromptStrategy { get; set; }
    [Id(23)] public PresetTaskExecutionDto Execution { get; set; }
    [Id(24)] public PresetTaskSceneDto? Scene { get; set; }
    /// <summary>
    /// An optional hero id; AllowHeroOverride is a separate flag.
    /// </summary>
    [Id(25)] public string? ServerDecidedHeroId { get; set; }
}
