/*
 * Declares data-transfer shapes for OmniRoute model-catalog status, a skill gallery with its
 * detail and install views, and the management of trusted skill providers and their match rules.
 * The classes hold data only and have no behaviour. Property initializers set the defaults, so a
 * new instance has empty lists and strings rather than nulls. Classes marked GenerateSerializer
 * carry Orleans Id and Alias attributes so they can cross grain boundaries; the other classes have
 * no Orleans serialization attributes. Several types nest others: the settings response wraps a
 * catalog status, and gallery items and details embed a trusted-provider summary.
 */
using System;
using System.Collections.Generic;
using Orleans;
using Orleans.Concurrency;

namespace CalsaBex.Application.Contracts.Dto;

// ============================================================
// OmniRoute
// ============================================================

[GenerateSerializer]
[Alias("PCode.Application.Contracts.Dto.OmniRouteModelCatalogStatusDto")]
public class OmniRouteModelCatalogStatusDto
{
    /// <summary>
    /// Orleans matches these fields by their Id numbers, not by property name. Existing Ids must
    /// therefore keep their values, and any new property needs an unused Id, or the sender and
    /// receiver would map values to the wrong properties.
    /// </summary>
    [Id(0)] public List<OmniRouteModelCatalogEntryDto> Entries { get; set; } = [];
    [Id(1)] public DateTimeOffset? LastAttemptedAtUtc { get; set; }
    [Id(2)] public DateTimeOffset? LastSuccessfulRefreshAtUtc { get; set; }
    [Id(3)] public bool IsStale { get; set; }
    /// <summary>
    /// Source starts at this default description of the catalog origin, while the branch-level
    /// status below starts at "system-default".
    /// </summary>
    [Id(4)] public string Source { get; set; } = "omniroute /v1/models";
    [Id(5)] public string? LastError { get; set; }
    [Id(6)] public int? RefreshDurationMs { get; set; }
    [Id(7)] public string? ApiEndpoint { get; set; }
}

/// <summary>
/// Summary of the effective OmniRoute catalog for one branch.
/// Unlike <see cref="OmniRouteModelCatalogStatusDto"/>, which summarizes the raw
/// branch-local entry bundle, this DTO reports the catalog that would actually
/// be sent to the OmniRoute API after merge/fallback resolution.
/// </summary>
public class OmniRouteBranchCatalogStatusDto
{
    /// <summary>
    /// This class has no Orleans serialization attributes, unlike the raw catalog status above. It
    /// reports only EntryCount, not the entries themselves.
    /// </summary>
    public bool Enabled { get; set; }
    public string Source { get; set; } = "system-default";
    public bool IsStale { get; set; }
    public string? LastError { get; set; }
    public int EntryCount { get; set; }
    public string? ApiEndpoint { get; set; }
}

/// <summary>
/// Combines the OmniRoute settings with the live runtime status
/// and the model catalog summary.
/// </summary>
public class OmniRouteSettingsResponseDto
{
    /// <summary>
    /// Each section is initialized with new(), so a response built without assigning them still has
    /// non-null Settings, Runtime and ModelCatalog.
    /// </summary>
    public OmniRouteSettingsDto Settings { get; set; } = new();
    public OmniRouteRuntimeStatusDto Runtime { get; set; } = new();
    public OmniRouteModelCatalogStatusDto ModelCatalog { get; set; } = new();
}

// ============================================================
// Skill gallery
// ============================================================

public sealed class SkillGalleryResponseDto
{
    public List<SkillGallerySkillDto> Items { get; init; } = [];
    /// <summary>
    /// GeneratedAtUtc has no initializer, so it holds DateTime's default value unless the creator
    /// sets it.
    /// </summary>
    public DateTime GeneratedAtUtc { get; init; }
    public SkillGalleryRepositoryDiscoveryDto RepositoryDiscovery { get; init; }
}

/// <summary>
/// Represents one gallery row. IsTrustedSource and TrustedProvider are set independently, and
/// nothing in this class ties one to the other.
/// </summary>
public sealed class SkillGallerySkillDto
{
    public string Id { get; init; } = string.Empty;
    public string Name { get; init; } = string.Empty;
    public string Source { get; init; } = string.Empty;
    public int Installs { get; init; }
    public bool IsTrustedSource { get; init; }
    public TrustedSkillProviderTrustSummaryDto? TrustedProvider { get; init; }
}

public sealed class SkillGalleryRepositoryDiscoveryDto
{
    /// <summary>
    /// Mode and Outcome are plain strings that start at "catalog" and "skills-found". The remaining
    /// discovery fields are nullable and stay null unless set.
    /// </summary>
    public string Mode { get; init; } = "catalog";
    public string Outcome { get; init; } = "skills-found";
    public string? RequestedQuery { get; init; }
    public string? NormalizedSource { get; init; }
    public string? RepositoryUrl { get; init; }
    public string? ErrorCode { get; init; }
    public string? Message { get; init; }
}

/// <summary>
/// The install-related fields here repeat those of SkillGalleryInstallContextDto below by name and
/// type, from IsInstallable through InstallHint.
/// </summary>
public sealed class SkillGalleryDetailDto
{
    public string Id { get; init; } = string.Empty;
    public string Source { get; init; } = string.Empty;
    public string SkillSlug { get; init; } = string.Empty;
    public string? Description { get; init; }
    public string? RepositoryName { get; init; }
    public string? RepositoryFullName { get; init; }
    public string? RepositoryUrl { get; init; }
    public string? RepositoryDefaultBranch { get; init; }
    /// <summary>
    /// Using a nullable bool keeps an unknown visibility (null) distinct from a public repository
    /// (false).
    /// </summary>
    public bool? RepositoryPrivate { get; init; }
    public bool IsInstallable { get; init; }
    public bool IsTrustedSource { get; init; }
    public TrustedSkillProviderTrustSummaryDto? TrustedProvider { get; init; }
    public string? InstallReference { get; init; }
    public string? InstallCommandPreview { get; init; }
    public string? InstallVersion { get; init; }
    public string? InstallHint { get; init; }
}

/// <summary>
/// Shared installability payload used by both skill gallery detail DTOs and
/// source-backed gfiles file DTOs.
/// </summary>
public sealed class SkillGalleryInstallContextDto
{
    public string Id { get; init; } = string.Empty;
    public string Source { get; init; } = string.Empty;
    public string SkillSlug { get; init; } = string.Empty;
    public bool IsInstallable { get; init; }
    public bool IsTrustedSource { get; init; }
    public TrustedSkillProviderTrustSummaryDto? TrustedProvider { get; init; }
    public string? InstallReference { get; init; }
    public string? InstallCommandPreview { get; init; }
    public string? InstallVersion { get; init; }
    public string? InstallHint { get; init; }
}

// ============================================================
// Trusted skill providers
// ============================================================

[GenerateSerializer]
[Alias("PCode.Application.Contracts.Dto.TrustedSkillProviderTrustSummaryDto")]
public sealed class TrustedSkillProviderTrustSummaryDto
{
    /// <summary>
    /// Names the provider that matched a source. MatchedRuleType and MatchedRuleValue are nullable,
    /// so a summary can exist without naming the rule.
    /// </summary>
    [Id(0)] public string ProviderId { get; set; } = string.Empty;
    [Id(1)] public string DisplayName { get; set; } = string.Empty;
    [Id(2)] public string BadgeLabel { get; set; } = string.Empty;
    [Id(3)] public string? MatchedRuleType { get; set; }
    [Id(4)] public string? MatchedRuleValue { get; set; }
    [Id(5)] public bool IsPreset { get; set; }
}

/// <summary>
/// Holds one rule as a match type and a value; MatchType defaults to "exact" when it is not set.
/// </summary>
[GenerateSerializer]
[Alias("PCode.Application.Contracts.Dto.TrustedSkillProviderMatchRuleDto")]
public sealed class TrustedSkillProviderMatchRuleDto
{
    [Id(0)] public string MatchType { get; set; } = "exact";
    [Id(1)] public string Value { get; set; } = string.Empty;
}

[GenerateSerializer]
[Alias("PCode.Application.Contracts.Dto.TrustedSkillProviderDto")]
public sealed class TrustedSkillProviderDto
{
    [Id(0)] public string ProviderId { get; set; } = string.Empty;
    [Id(1)] public string DisplayName { get; set; } = string.Empty;
    [Id(2)] public string BadgeLabel { get; set; } = string.Empty;
    [Id(3)] public bool IsPreset { get; set; }
    [Id(4)] public bool IsEnabled { get; set; }
    [Id(5)] public int SortOrder { get; set; }
    [Id(6)] public int RuleCount { get; set; }
    /// <summary>
    /// RuleCount is a separately set number and is not computed from MatchRules in this class.
    /// </summary>
    [Id(7)] public List<string> SourceExamples { get; set; } = [];
    /// <summary>
    /// Ordered token templates used for host-agnostic source matching.
    /// </summary>
    [Id(8)] public List<TrustedSkillProviderMatchRuleDto> MatchRules { get; set; } = [];
}

[GenerateSerializer]
[Alias("PCode.Application.Contracts.Dto.TrustedSkillProviderListResponseDto")]
public sealed class TrustedSkillProviderListResponseDto
{
    [Id(0)] public DateTime GeneratedAtUtc { get; set; }
    /// <summary>
    /// Version is an int carried alongside the list; nothing in this class sets or increments it.
    /// </summary>
    [Id(1)] public int Version { get; set; }
    [Id(2)] public List<TrustedSkillProviderDto> Items { get; set; } = [];
}

[GenerateSerializer]
[Alias("PCode.Application.Contracts.Dto.UpsertTrustedSkillProviderRequestDto")]
public sealed class UpsertTrustedSkillProviderRequestDto
{
    [Id(0)] public string ProviderId { get; set; } = string.Empty;
    [Id(1)] public string DisplayName { get; set; } = string.Empty;
    [Id(2)] public string? BadgeLabel { get; set; }
    /// <summary>
    /// IsEnabled defaults to true, so a request built without setting it enables the provider.
    /// BadgeLabel here is nullable, while the provider DTO above always carries a non-null string.
    /// </summary>
    [Id(3)] public bool IsEnabled { get; set; } = true;
    [Id(4)] public int SortOrder { get; set; }
    /// <summary>
    /// Ordered token templates describing how a discovered source proves this
    /// provider when host names are not stable identifiers.
    /// </summary>
    [Id(5)] public List<TrustedSkillProviderMatchRuleDto> MatchRules { get; set; } = [];
}

[GenerateSerializer]
[Alias("PCode.Application.Contracts.Dto.DeleteTrustedSkillProviderRequestDto")]
public sealed class DeleteTrustedSkillProviderRequestDto
{
    /// <summary>
    /// A delete request carries only the provider id.
    /// </summary>
    [Id(0)] public string ProviderId { get; set; } = string.Empty;
}
