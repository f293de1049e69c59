/*
 * Defines the Orleans-serializable shapes for proposal optimization. A request carries a title, a
 * description and optional path, direction, scenario and language settings. The response bundles
 * the optimized result, a summary of what was applied, and a correlation id. The result and the
 * summary each carry a validity flag and a diagnostics list. The summary also holds hero, executor
 * and routing fields of the same kinds as those in the route DTO.
 */
using System;
using System.Collections.Generic;
using Orleans;
using Orleans.Serialization;
using Volo.Abp.Application.Dtos;
using CalsaBex.Models;

namespace CalsaBex.Application.Contracts.Dto;

/// <summary>
/// Each Alias names the type on the wire and each Id names a field, so neither may change if data
/// serialized earlier is still to be read.
/// </summary>
[GenerateSerializer, Alias("PCode.Application.Contracts.Dto.ProposalOptimizationBundleRequestDto")]
public sealed class ProposalOptimizationBundleRequestDto
{
    /// <summary>
    /// Title and Description start as empty strings, so they are null only when set to null
    /// explicitly.
    /// </summary>
    [Id(0)] public string Title { get; set; } = string.Empty;

    [Id(1)] public string Description { get; set; } = string.Empty;

    [Id(2)] public string? ProjectPath { get; set; }

    [Id(3)] public bool IsDefaultTitle { get; set; }

    [Id(4)] public string? OptimizationDirection { get; set; }

    [Id(5)] public string? OriginalChiefComplaint { get; set; }

    [Id(6)] public ProposalOptimizationScenarioSettingsDto? ScenarioSettings { get; set; }

    /// <summary>
    /// Kept as an unchecked string; ProposalContentLanguage.Normalize can trim it and reject
    /// unsupported codes.
    /// </summary>
    [Id(7)] public string? ProposalContentLanguage { get; set; }
}

[GenerateSerializer, Alias("PCode.Application.Contracts.Dto.ProposalOptimizationExecutionRouteDto")]
public sealed class ProposalOptimizationExecutionRouteDto
{
    [Id(0)] public string CessionId { get; set; } = string.Empty;

    [Id(1)] public string? HeroId { get; set; }

    [Id(2)] public string? HeroName { get; set; }

    [Id(3)] public string? HeroIcon { get; set; }

    /// <summary>
    /// Nullable, so an unresolved executor reads as null rather than as the enum's default member.
    /// </summary>
    [Id(4)] public AIProviderType? ExecutorType { get; set; }

    [Id(5)] public string SelectionSource { get; set; } = string.Empty;

    [Id(6)] public string? StageKey { get; set; }

    [Id(7)] public string? ScriptKey { get; set; }
}

[GenerateSerializer, Alias("PCode.Application.Contracts.Dto.ProposalOptimizationBundleResponseDto")]
public sealed class ProposalOptimizationBundleResponseDto
{
    /// <summary>
    /// Result and Summary are created eagerly, so a newly built response never has them null.
    /// </summary>
    [Id(0)] public ProposalOptimizationBundleResultDto Result { get; set; } = new();

    [Id(1)] public ProposalOptimizationBundleSummaryDto Summary { get; set; } = new();

    [Id(2)] public string CorrelationId { get; set; } = string.Empty;
}

[GenerateSerializer, Alias("PCode.Application.Contracts.Dto.ProposalOptimizationBundleResultDto")]
public sealed class ProposalOptimizationBundleResultDto
{
    [Id(0)] public string? OptimizedTitle { get; set; }

    [Id(1)] public string? OptimizedProposalMarkdown { get; set; }

    [Id(2)] public string OptimizedProposalName { get; set; } = string.Empty;

    [Id(3)] public string OptimizedDescription { get; set; } = string.Empty;

    /// <summary>
    /// Field ids in this class run 0–3 and then 5–7, so a new member needs an id that is not
    /// already in use.
    /// </summary>
    [Id(5)] public ProposalOptimizationScenarioSettingsDto? ScenarioSettings { get; set; }

    [Id(6)] public ProposalOptimizationBundleValidationResultDto Validation { get; set; } = new();

    [Id(7)] public string? RawResponse { get; set; }
}

[GenerateSerializer, Alias("PCode.Application.Contracts.Dto.ProposalOptimizationBundleValidationResultDto")]
public sealed class ProposalOptimizationBundleValidationResultDto
{
    [Id(0)] public bool IsValid { get; set; }

    [Id(1)] public List<ProposalOptimizationDiagnosticDto> Diagnostics { get; set; } = [];
}

[GenerateSerializer, Alias("PCode.Application.Contracts.Dto.ProposalOptimizationBundleSummaryDto")]
public sealed class ProposalOptimizationBundleSummaryDto
{
    [Id(0)] public string RequestFingerprint { get; set; } = string.Empty;

    [Id(1)] public DateTime GeneratedAtUtc { get; set; }

    [Id(2)] public string Source { get; set; } = string.Empty;

    [Id(3)] public string AppliedTitle { get; set; } = string.Empty;

    [Id(4)] public string AppliedProposalName { get; set; } = string.Empty;

    [Id(5)] public bool ProposalDraftAvailable { get; set; }

    /// <summary>
    /// These status and mode values are plain strings that default to "not-configured" and
    /// "preserved", so readers must compare the exact text.
    /// </summary>
    [Id(8)] public string ScenarioSettingsStatus { get; set; } = "not-configured";

    [Id(9)] public string AppliedTitleMode { get; set; } = "preserved";

    /// <summary>
    /// These properties are separate from Result.Validation; nothing in these types keeps the two
    /// in step.
    /// </summary>
    [Id(10)] public bool IsValid { get; set; }

    [Id(11)] public List<ProposalOptimizationDiagnosticDto> Diagnostics { get; set; } = [];

    [Id(12)] public string? OptimizedTitleCandidate { get; set; }

    [Id(13)] public string? ProposalDraftPreview { get; set; }

    [Id(14)] public string? ArtifactPath { get; set; }

    [Id(15)] public string? CorrelationId { get; set; }

    [Id(16)] public string? ResolvedHeroId { get; set; }

    [Id(17)] public string? ResolvedHeroName { get; set; }

    [Id(18)] public string? ResolvedHeroIcon { get; set; }

    [Id(19)] public AIProviderType? ResolvedHeroExecutorType { get; set; }

    [Id(20)] public string? HeroSelectionSource { get; set; }

    [Id(21)] public string? HeroRoutingStageKey { get; set; }

    [Id(22)] public string? HeroRoutingScriptKey { get; set; }

    [Id(23)] public string? OptimizationCessionId { get; set; }
}

[GenerateSerializer, Alias("PCode.Application.Contracts.Dto.ProposalOptimizationDiagnosticDto")]
public sealed class ProposalOptimizationDiagnosticDto
{
    [Id(0)] public string Code { get; set; } = string.Empty;

    /// <summary>
    /// Defaults to "info", so a diagnostic built without a severity counts as informational.
    /// </summary>
    [Id(1)] public string Severity { get; set; } = "info";

    [Id(2)] public string Message { get; set; } = string.Empty;

    [Id(3)] public string? Field { get; set; }
}
