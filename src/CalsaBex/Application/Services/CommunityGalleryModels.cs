namespace CalsaBex.Application.Services;

/// <summary>
/// A parsed community gallery index: its schema version, when and by whom it was published, and
/// its task entries.
/// </summary>
public sealed record CommunityGalleryIndex(
    int SchemaVersion,
    DateTimeOffset GeneratedAt,
    string Publisher,
    string? Source,
    IReadOnlyList<CommunityGalleryTaskEntry> Tasks);

/// <summary>
/// One task of the index. Name and Summary map locales to text.
/// </summary>
public sealed record CommunityGalleryTaskEntry(
    string TaskId,
    IReadOnlyDictionary<string, string> Name,
    IReadOnlyDictionary<string, string> Summary,
    string Category,
    IReadOnlyList<string> Tags,
    string Publisher,
    string Source,
    string Version,
    DateTimeOffset? PublishedAt,
    string DetailUrl,
    string PackageUrl,
    CommunityGalleryCompatibility Compatibility,
    CommunityGalleryIntegrity Integrity,
    string? Icon);

/// <summary>
/// The detail document of one task, read from its detail URL.
/// </summary>
public sealed record CommunityGalleryTaskDetail(
    int SchemaVersion,
    string TaskId,
    string Version,
    string Publisher,
    string Source,
    DateTimeOffset? PublishedAt,
    DateTimeOffset? GeneratedAt,
    IReadOnlyDictionary<string, string> Name,
    IReadOnlyDictionary<string, string> Summary,
    IReadOnlyDictionary<string, string> Description,
    string Category,
    IReadOnlyList<string> Tags,
    CommunityGalleryCompatibility Compatibility,
    IReadOnlyList<CommunityGalleryRequirement> Requirements,
    CommunityGalleryResources Resources,
    CommunityGalleryPackageInfo Package,
    CommunityGalleryDocumentation Documentation,
    CommunityGalleryLocalization? Localization,
    string? Icon);

/// <summary>
/// The agent, skills and command-line tools a task needs.
/// </summary>
public sealed record CommunityGalleryCompatibility(
    string? Agent,
    IReadOnlyList<string> Skills,
    IReadOnlyList<CommunityGalleryCliRequirement> Cli);

public sealed record CommunityGalleryCliRequirement(string Name, string? Command, IReadOnlyList<string> Args);

public sealed record CommunityGalleryRequirement(string Type, string Name, string? Command, IReadOnlyList<string> Args);

/// <summary>
/// The hash the downloaded package must match.
/// </summary>
public sealed record CommunityGalleryIntegrity(string Algorithm, string Sha256);

public sealed record CommunityGalleryResources(
    string? Manifest,
    string? Backend,
    string? Frontend,
    string? Prompts,
    IReadOnlyList<string> Locales,
    IReadOnlyList<string> StorePage);

public sealed record CommunityGalleryPackageInfo(
    string PackageUrl,
    string MediaType,
    long? Size,
    string Sha256,
    string? Algorithm);

public sealed record CommunityGalleryDocumentation(
    IReadOnlyDictionary<string, string> StorePage,
    IReadOnlyList<CommunityGalleryDocumentationLink> External);

public sealed record CommunityGalleryDocumentationLink(string Label, string Url);

public sealed record CommunityGalleryLocalization(string? DefaultLocale, IReadOnlyList<string> SupportedLocales);
