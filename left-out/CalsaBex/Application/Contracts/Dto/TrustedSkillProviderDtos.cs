/*
 * Orleans-serializable contracts for trusted skill providers: one describes which provider and
 * which of its rules matched, the other carries the fields needed to create or update a provider
 * together with its match rules. Each `Id` number identifies its property on the wire, so
 * renumbering one changes how existing payloads are read.
 */
using System.Collections.Generic;
using Orleans;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public sealed class TrustedSkillProviderTrustSummaryDto
{
    [Id(0)]
    public string ProviderId { get; set; } = string.Empty;

    [Id(1)]
    public string DisplayName { get; set; } = string.Empty;

    [Id(2)]
    public string BadgeLabel { get; set; } = string.Empty;

    [Id(3)]
    public string MatchedRuleType { get; set; } = string.Empty;

    [Id(4)]
    public string MatchedRuleValue { get; set; } = string.Empty;

    [Id(5)]
    public bool IsPreset { get; set; }
}

[GenerateSerializer]
public sealed class UpsertTrustedSkillProviderRequestDto
{
    [Id(0)]
    public string? ProviderId { get; set; }

    [Id(1)]
    public string? DisplayName { get; set; }

    [Id(2)]
    public string? BadgeLabel { get; set; }

    [Id(3)]
    public bool IsEnabled { get; set; }

    [Id(4)]
    public int SortOrder { get; set; }

    /// <summary>
    /// Starts as an empty list, so code reading a freshly constructed request can iterate it
    /// without a null check.
    /// </summary>
    [Id(5)]
    public List<TrustedSkillProviderMatchRuleDto> MatchRules { get; set; } = new();
}
