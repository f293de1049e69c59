using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class HeroAgentCliSettingDto
{
    [Id(0)] public string ProviderType { get; set; } = string.Empty;
    [Id(1)] public string Id { get; set; } = string.Empty;
    [Id(2)] public string Family { get; set; } = string.Empty;
    [Id(3)] public string Name { get; set; } = string.Empty;
    [Id(4)] public string Icon { get; set; } = string.Empty;
    [Id(5)] public string SourceLabel { get; set; } = string.Empty;
    [Id(6)] public int SortOrder { get; set; }
    [Id(7)] public List<string> DefaultParameters { get; set; } = [];
    [Id(8)] public bool IsEnabled { get; set; }
    [Id(9)] public bool IsBeta { get; set; }
    [Id(10)] public string CliVersion { get; set; } = string.Empty;
    [Id(11)] public bool IsCliAvailable { get; set; }
    [Id(12)] public List<string> SupportedFeatures { get; set; } = [];
    [Id(13)] public string BuiltInSkillsReasonCode { get; set; } = string.Empty;
    [Id(14)] public string? ImageInputReasonCode { get; set; }
    [Id(15)] public string? CustomIcon { get; set; }
    [Id(16)] public bool ModelImageInputsAvailable { get; set; }
    [Id(17)] public List<string> ModelImageInputs { get; set; } = [];
    [Id(18)] public List<string> Providers { get; set; } = [];
}
