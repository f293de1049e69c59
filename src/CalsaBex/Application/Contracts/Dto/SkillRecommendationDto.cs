/*
 * Describes the data used to recommend and install skills, as Orleans-serialized classes: a
 * configuration summary of heroes and prompts, a generation request and its response, the project
 * context, generated queries and raw candidates, and a batch install request and response with
 * counts. Each class carries an [Alias] and each member an [Id], and these, not the C# names or
 * namespace, identify the data on the wire, so changing an Id changes the format. Lists start
 * empty and non-nullable strings start with fixed defaults.
 */
using System.Collections.Generic;
using System;
using System.ComponentModel.DataAnnotations;
using Orleans;
using CalsaBex.Models;

namespace CalsaBex.Application.Contracts.Dto;

/// <summary>
/// Configuration summary for skill recommendations.
/// </summary>
[GenerateSerializer]
[Alias("PCode.Application.Contracts.Dto.SkillRecommendationConfigDto")]
public sealed class SkillRecommendationConfigDto
{
    /// <summary>
    /// The config Locale and each prompt's Locale default to "en-US" separately, and nothing ties
    /// them together.
    /// </summary>
    [Id(0)] public string Locale { get; set; } = "en-US";
    /// <summary>
    /// Either effective hero may be null, and nothing here requires it to appear in
    /// SelectableHeroes.
    /// </summary>
    [Id(1)] public SkillRecommendationHeroSummaryDto? EffectiveSearchHero { get; set; }
    [Id(2)] public SkillRecommendationHeroSummaryDto? EffectiveRankingHero { get; set; }
    [Id(3)] public List<SkillRecommendationHeroSummaryDto> SelectableHeroes { get; set; } = new();
    /// <summary>
    /// Prompts default to a new summary rather than null, so an unset prompt has an empty PromptId
    /// and Scenario and Source "Default".
    /// </summary>
    [Id(4)] public SkillRecommendationPromptSummaryDto SearchPrompt { get; set; } = new();
    [Id(5)] public SkillRecommendationPromptSummaryDto RankingPrompt { get; set; } = new();
}

[GenerateSerializer]
[Alias("PCode.Application.Contracts.Dto.SkillRecommendationHeroSummaryDto")]
public sealed class SkillRecommendationHeroSummaryDto
{
    [Id(0)] public string HeroId { get; set; } = string.Empty;
    [Id(1)] public string Name { get; set; } = string.Empty;
    [Id(2)] public string? Icon { get; set; }
    [Id(3)] public string? Description { get; set; }
    /// <summary>
    /// An unset ExecutorType holds default(AIProviderType), the enum's zero value.
    /// </summary>
    [Id(4)] public AIProviderType ExecutorType { get; set; }
    [Id(5)] public string? SelectionSource { get; set; }
}

[GenerateSerializer]
[Alias("PCode.Application.Contracts.Dto.SkillRecommendationPromptSummaryDto")]
public sealed class SkillRecommendationPromptSummaryDto
{
    [Id(0)] public string PromptId { get; set; } = string.Empty;
    [Id(1)] public string Scenario { get; set; } = string.Empty;
    [Id(2)] public string Locale { get; set; } = "en-US";
    [Id(3)] public string Source { get; set; } = "Default";
    [Id(4)] public string? Description { get; set; }
    [Id(5)] public string? StageStyleKey { get; set; }
    [Id(6)] public string? StageStyleLabel { get; set; }
    [Id(7)] public string? ArtStyle { get; set; }
    [Id(8)] public string? DisplayMode { get; set; }
    [Id(9)] public string? PromptDirection { get; set; }
    [Id(10)] public PromptImageSummaryDto? ImageSummary { get; set; }
}

/// <summary>
/// Request payload for generating skill recommendations.
/// </summary>
[GenerateSerializer]
[Alias("PCode.Application.Contracts.Dto.GenerateSkillRecommendationsRequestDto")]
public sealed class GenerateSkillRecommendationsRequestDto
{
    [Id(0)] public string Locale { get; set; } = "en-US";
    /// <summary>
    /// Both counts are nullable, so leaving them unset stays distinct from an explicit 0; this type
    /// enforces no range, so negative or very large values pass through.
    /// </summary>
    [Id(1)] public int? QueryCountHint { get; set; }
    [Id(2)] public int? MaxRecommendationCount { get; set; }
    [Id(3)] public string? SearchHeroId { get; set; }
    [Id(4)] public string? RankingHeroId { get; set; }
}

/// <summary>
/// Response payload returned by skill recommendation generation.
/// </summary>
[GenerateSerializer]
[Alias("PCode.Application.Contracts.Dto.SkillRecommendationResponseDto")]
public sealed class SkillRecommendationResponseDto
{
    /// <summary>
    /// An unset GeneratedAtUtc is DateTime.MinValue, and the UTC kind named here is not checked.
    /// </summary>
    [Id(0)] public DateTime GeneratedAtUtc { get; set; }
    [Id(1)] public string Locale { get; set; } = "en-US";
    [Id(2)] public List<string> SearchQueries { get; set; } = new();
    [Id(3)] public List<SkillRecommendationItemDto> Items { get; set; } = new();
    [Id(4)] public List<string> Warnings { get; set; } = new();
    /// <summary>
    /// The flag is stored apart from Warnings, so a response can carry warnings with it false, or
    /// the reverse.
    /// </summary>
    [Id(5)] public bool HasPartialContextFailures { get; set; }
    /// <summary>
    /// These counts are plain ints defaulting to 0 and are not derived from SearchQueries or Items.
    /// </summary>
    [Id(6)] public int ExploredProjectCount { get; set; }
    [Id(7)] public int ExploredRepositoryCount { get; set; }
    [Id(8)] public int CandidateCount { get; set; }
    [Id(9)] public SkillRecommendationHeroSummaryDto? EffectiveSearchHero { get; set; }
    [Id(10)] public SkillRecommendationHeroSummaryDto? EffectiveRankingHero { get; set; }
}

/// <summary>
/// A single skill recommendation item.
/// </summary>
[GenerateSerializer]
[Alias("PCode.Application.Contracts.Dto.SkillRecommendationItemDto")]
public sealed class SkillRecommendationItemDto
{
    /// <summary>
    /// Repeats every candidate property and adds recommendation fields, but under different Ids
    /// (InstallReference is Id 7 on a candidate and Id 13 here), so copying between the two must go
    /// by property name.
    /// </summary>
    [Id(0)] public string Id { get; set; } = string.Empty;
    [Id(1)] public string Name { get; set; } = string.Empty;
    [Id(2)] public string Source { get; set; } = string.Empty;
    [Id(3)] public string SkillSlug { get; set; } = string.Empty;
    [Id(4)] public int Installs { get; set; }
    [Id(5)] public bool AlreadyInstalled { get; set; }
    [Id(6)] public bool IsInstallable { get; set; }
    [Id(7)] public string RecommendationState { get; set; } = "recommended";
    [Id(8)] public string? RecommendationReason { get; set; }
    [Id(9)] public string? FitSummary { get; set; }
    [Id(10)] public List<string> MatchedProjectNames { get; set; } = new();
    /// <summary>
    /// SelectionDisabledReason is kept apart from IsInstallable and AlreadyInstalled; the type does
    /// not keep them consistent.
    /// </summary>
    [Id(11)] public string? SelectionDisabledReason { get; set; }
    [Id(12)] public string? NormalizedSkillKey { get; set; }
    [Id(13)] public string? InstallReference { get; set; }
    [Id(14)] public string? InstallCommandPreview { get; set; }
    [Id(15)] public string? InstallVersion { get; set; }
    /// <summary>
    /// IsTrustedSource and TrustedProvider are set separately, so the flag can be true with a null
    /// provider summary, or false with one present.
    /// </summary>
    [Id(16)] public bool IsTrustedSource { get; set; }
    [Id(17)] public TrustedSkillProviderTrustSummaryDto? TrustedProvider { get; set; }
}

[GenerateSerializer]
[Alias("PCode.Application.Contracts.Dto.InstallRecommendedSkillsRequestDto")]
public sealed class InstallRecommendedSkillsRequestDto
{
    [Id(0)] public List<InstallSkillRequestDto> Items { get; set; } = new();
}

[GenerateSerializer]
[Alias("PCode.Application.Contracts.Dto.InstallRecommendedSkillsResponseDto")]
public sealed class InstallRecommendedSkillsResponseDto
{
    [Id(0)] public DateTime GeneratedAtUtc { get; set; }
    [Id(1)] public List<InstallSkillResultDto> Items { get; set; } = new();
    /// <summary>
    /// Summary defaults to a new instance whose counts are all 0 and whose HasFailures is false.
    /// </summary>
    [Id(2)] public RecommendationBatchInstallSummaryDto Summary { get; set; } = new();
    [Id(3)] public List<string> Warnings { get; set; } = new();
}

[GenerateSerializer]
[Alias("PCode.Application.Contracts.Dto.RecommendationBatchInstallSummaryDto")]
public sealed class RecommendationBatchInstallSummaryDto
{
    /// <summary>
    /// Every count is stored, not computed, so RequestedCount 3 with ProcessedCount 2 and
    /// SuccessCount 1 is representable without any total check.
    /// </summary>
    [Id(0)] public int RequestedCount { get; set; }
    [Id(1)] public int ProcessedCount { get; set; }
    [Id(2)] public int SuccessCount { get; set; }
    [Id(3)] public int FailureCount { get; set; }
    [Id(4)] public int AlreadyInstalledCount { get; set; }
    [Id(5)] public int BusyCount { get; set; }
    [Id(6)] public int PrerequisiteMissingCount { get; set; }
    [Id(7)] public int UnsupportedCount { get; set; }
    /// <summary>
    /// HasFailures is its own field, not derived from FailureCount, so a reader needing both should
    /// not assume they agree.
    /// </summary>
    [Id(8)] public bool HasFailures { get; set; }
}

[GenerateSerializer]
[Alias("PCode.Application.Contracts.Dto.SkillRecommendationProjectContextDto")]
public sealed class SkillRecommendationProjectContextDto
{
    /// <summary>
    /// Overview is a context-level string, separate from each project's own Summary.
    /// </summary>
    [Id(0)] public string Overview { get; set; } = string.Empty;
    [Id(1)] public List<SkillRecommendationProjectContextProjectDto> Projects { get; set; } = new();
    [Id(2)] public List<string> Warnings { get; set; } = new();
    [Id(3)] public bool HasPartialFailures { get; set; }
    /// <summary>
    /// ExploredProjectCount need not equal Projects.Count, since both explored counts are plain
    /// stored values defaulting to 0.
    /// </summary>
    [Id(4)] public int ExploredProjectCount { get; set; }
    [Id(5)] public int ExploredRepositoryCount { get; set; }
}

[GenerateSerializer]
[Alias("PCode.Application.Contracts.Dto.SkillRecommendationProjectContextProjectDto")]
public sealed class SkillRecommendationProjectContextProjectDto
{
    [Id(0)] public string Id { get; set; } = string.Empty;
    [Id(1)] public string Name { get; set; } = string.Empty;
    [Id(2)] public string Path { get; set; } = string.Empty;
    [Id(3)] public string? Description { get; set; }
    [Id(4)] public bool IsMonoSpecs { get; set; }
    [Id(5)] public string Summary { get; set; } = string.Empty;
    [Id(6)] public List<string> TechStacks { get; set; } = new();
    [Id(7)] public List<string> Languages { get; set; } = new();
    [Id(8)] public List<string> Domains { get; set; } = new();
    [Id(9)] public List<string> KeyFiles { get; set; } = new();
    [Id(10)] public List<string> RepresentativeDirectories { get; set; } = new();
    /// <summary>
    /// Excerpts are nullable, so a project or repository without one carries null rather than an
    /// empty string.
    /// </summary>
    [Id(11)] public string? ReadmeExcerpt { get; set; }
    [Id(12)] public string? AgentsExcerpt { get; set; }
    /// <summary>
    /// Each project nests its repositories, which keep the descriptive lists and excerpts but add
    /// RelativePath and Type and drop Id, Description and IsMonoSpecs.
    /// </summary>
    [Id(13)] public List<SkillRecommendationProjectContextRepositoryDto> Repositories { get; set; } = new();
}

[GenerateSerializer]
[Alias("PCode.Application.Contracts.Dto.SkillRecommendationProjectContextRepositoryDto")]
public sealed class SkillRecommendationProjectContextRepositoryDto
{
    [Id(0)] public string Name { get; set; } = string.Empty;
    [Id(1)] public string Path { get; set; } = string.Empty;
    [Id(2)] public string RelativePath { get; set; } = string.Empty;
    [Id(3)] public string? Type { get; set; }
    [Id(4)] public string Summary { get; set; } = string.Empty;
    [Id(5)] public List<string> TechStacks { get; set; } = new();
    [Id(6)] public List<string> Languages { get; set; } = new();
    [Id(7)] public List<string> Domains { get; set; } = new();
    [Id(8)] public List<string> KeyFiles { get; set; } = new();
    [Id(9)] public List<string> RepresentativeDirectories { get; set; } = new();
    [Id(10)] public string? ReadmeExcerpt { get; set; }
    [Id(11)] public string? AgentsExcerpt { get; set; }
}

[GenerateSerializer]
[Alias("PCode.Application.Contracts.Dto.SkillRecommendationQueryGenerationResultDto")]
public sealed class SkillRecommendationQueryGenerationResultDto
{
    /// <summary>
    /// Queries defaults to empty and Reasoning to null, so an empty result is still a non-null
    /// object.
    /// </summary>
    [Id(0)] public List<string> Queries { get; set; } = new();
    [Id(1)] public string? Reasoning { get; set; }
}

[GenerateSerializer]
[Alias("PCode.Application.Contracts.Dto.SkillRecommendationCandidateDto")]
public sealed class SkillRecommendationCandidateDto
{
    /// <summary>
    /// A candidate has no recommendation state, reason or matched project names; those exist only
    /// on SkillRecommendationItemDto.
    /// </summary>
    [Id(0)] public string Id { get; set; } = string.Empty;
    [Id(1)] public string Name { get; set; } = string.Empty;
    [Id(2)] public string Source { get; set; } = string.Empty;
    [Id(3)] public string SkillSlug { get; set; } = string.Empty;
    [Id(4)] public int Installs { get; set; }
    [Id(5)] public bool AlreadyInstalled { get; set; }
    [Id(6)] public bool IsInstallable { get; set; }
    [Id(7)] public string? InstallReference { get; set; }
    [Id(8)] public string? InstallCommandPreview { get; set; }
    [Id(9)] public string? InstallVersion { get; set; }
    [Id(10)] public string? NormalizedSkillKey { get; set; }
}
