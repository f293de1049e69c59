using System.Collections.Generic;
using CalsaBex.Models;

namespace CalsaBex.Application.Contracts.Dto;

/// <summary>
/// One agent CLI as listed in the hero settings. IsEnabled already folds in whether the CLI was
/// found on this machine (IsCliAvailable).
/// </summary>
[GenerateSerializer]
public class HeroAgentCliSettingDto
{
    [Id(0)] public string Id { get; set; } = string.Empty;
    [Id(1)] public string Name { get; set; } = string.Empty;
    [Id(2)] public string Family { get; set; } = string.Empty;
    [Id(3)] public string Icon { get; set; } = string.Empty;
    [Id(4)] public string SourceLabel { get; set; } = string.Empty;
    [Id(5)] public AIProviderType ProviderType { get; set; }
    [Id(6)] public int SortOrder { get; set; }
    [Id(7)] public Dictionary<string, string> DefaultParameters { get; set; } = new();
    [Id(8)] public bool IsEnabled { get; set; }
    [Id(9)] public bool IsBeta { get; set; }
    [Id(10)] public string? CliVersion { get; set; }
    [Id(11)] public bool IsCliAvailable { get; set; }
    [Id(12)] public List<string> SupportedFeatures { get; set; } = [];
    [Id(13)] public string? BuiltInSkillsReasonCode { get; set; }
    [Id(14)] public string? ImageInputReasonCode { get; set; }
    [Id(15)] public AgentCliIconDto? CustomIcon { get; set; }
    /// <summary>
    /// False when the model list could not be read; ModelImageInputs is then empty, which differs
    /// from a readable list that has no models.
    /// </summary>
    [Id(16)] public bool ModelImageInputsAvailable { get; set; }
    [Id(17)] public List<HeroAgentCliModelImageInputDto> ModelImageInputs { get; set; } = [];
}
