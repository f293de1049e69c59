/*
 * Carries proposal-generation options across Orleans calls; each Id attribute fixes a member's
 * serialized slot, so existing Ids must stay unchanged when members are added.
 */
using System.Collections.Generic;
using Orleans;
using CalsaBex.Application.Contracts.Dto;

namespace CalsaBex.Orleans;

/// <summary>
/// Orleans 兼容版本：定向提案生成选项。
/// </summary>
[GenerateSerializer]
[Alias("PCode.Orleans.GenerateProposalOperationOptions")]
public record GenerateProposalOperationOptions
{
    /// <summary>
    /// Nullable, so "not set" stays distinct from false after serialization.
    /// </summary>
    [Id(0)]
    public bool? EnableExploreMode { get; init; }

    [Id(1)]
    public IReadOnlyList<PlanningDirectionOptionDto>? PlanningDirections { get; init; }

    [Id(2)]
    public string? HeroId { get; init; }

    /// <summary>
    /// Defaults to an empty string, not null, when not initialized.
    /// </summary>
    [Id(3)]
    public string ProposalContentLanguage { get; init; } = string.Empty;

    [Id(4)]
    public bool RequireDrafting { get; init; }

    [Id(5)]
    public bool UseConfiguredPlanningDirections { get; init; }
}
