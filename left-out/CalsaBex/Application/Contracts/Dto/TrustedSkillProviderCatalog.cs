/*
 * Orleans-serializable shapes for a provider catalog: a response holds a generation time, a
 * version and providers, each with display fields, flags, an ordering key and type/value match
 * rules.
 */
using System;
using System.Collections.Generic;
using Orleans;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public sealed class TrustedSkillProviderListResponseDto
{
    /// <summary>
    /// Orleans matches members by these Id numbers, so changing one breaks compatibility with data
    /// serialized under the old number.
    /// </summary>
    [Id(0)] public DateTime GeneratedAtUtc { get; set; }
    [Id(1)] public int Version { get; set; }
    [Id(2)] public List<TrustedSkillProviderDto> Items { get; set; } = new();
}

[GenerateSerializer]
public sealed class TrustedSkillProviderDto
{
    /// <summary>
    /// null! only silences the nullable warning; a new instance holds null here until assigned.
    /// </summary>
    [Id(0)] public string ProviderId { get; set; } = null!;
    [Id(1)] public string DisplayName { get; set; } = null!;
    [Id(2)] public string? BadgeLabel { get; set; }
    [Id(3)] public bool IsPreset { get; set; }
    [Id(4)] public bool IsEnabled { get; set; }
    [Id(5)] public int SortOrder { get; set; }
    [Id(6)] public int RuleCount { get; set; }
    [Id(7)] public List<string> SourceExamples { get; set; } = new();
    [Id(8)] public List<TrustedSkillProviderMatchRuleDto> MatchRules { get; set; } = new();
}

[GenerateSerializer]
public sealed class TrustedSkillProviderMatchRuleDto
{
    [Id(0)] public string MatchType { get; set; } = null!;
    [Id(1)] public string Value { get; set; } = null!;
}
