/*
 * Serializable shapes of the community gallery: an index entry per task, the detail document of
 * one task version, and the nested parts they share. Those parts cover compatibility, integrity,
 * installation, requirements, resources, package, documentation and localization. Localized texts
 * such as Name, Summary and Description are string-to-string dictionaries, and collections and
 * nested objects start empty, so an absent part reads as empty rather than null. Among the nested
 * objects, only the detail's Localization may be null. The Id numbers are how the generated
 * serializer keys each field, so renumbering or reusing one changes the serialized form.
 */
using System;
using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.Dto;

/// <summary>One task of the community gallery with its installation state here.</summary>
[GenerateSerializer]
public class CommunityGalleryTaskDto
{
    [Id(0)] public string TaskId { get; set; } = string.Empty;
    [Id(1)] public Dictionary<string, string> Name { get; set; } = [];
    [Id(2)] public Dictionary<string, string> Summary { get; set; } = [];
    [Id(3)] public string? Category { get; set; }
    [Id(4)] public List<string> Tags { get; set; } = [];
    [Id(5)] public string? Publisher { get; set; }
    [Id(6)] public string? Source { get; set; }
    [Id(7)] public string Version { get; set; } = string.Empty;
    /// <summary>
    /// DateTimeOffset keeps the publishing offset, so times from different zones stay comparable.
    /// </summary>
    [Id(8)] public DateTimeOffset? PublishedAt { get; set; }
    [Id(9)] public CommunityGalleryCompatibilityDto Compatibility { get; set; } = new();
    [Id(10)] public CommunityGalleryIntegrityDto Integrity { get; set; } = new();
    [Id(11)] public CommunityGalleryInstallationStateDto Installation { get; set; } = new();
    [Id(12)] public string? Icon { get; set; }
}

/// <summary>
/// Compatibility of a task: an optional agent, the skills it names and the command-line tools it
/// lists. This part is shared by the index entry and the detail.
/// </summary>
[GenerateSerializer]
public class CommunityGalleryCompatibilityDto
{
    [Id(0)] public string? Agent { get; set; }
    [Id(1)] public List<string> Skills { get; set; } = [];
    [Id(2)] public List<CommunityGalleryCliRequirementDto> Cli { get; set; } = [];
}

/// <summary>
/// One command-line tool entry: a name, an optional command and an argument list.
/// </summary>
[GenerateSerializer]
public class CommunityGalleryCliRequirementDto
{
    [Id(0)] public string Name { get; set; } = string.Empty;
    [Id(1)] public string? Command { get; set; }
    [Id(2)] public List<string> Args { get; set; } = [];
}

/// <summary>
/// Integrity data of a task: an algorithm name and a Sha256 string, both empty by default.
/// </summary>
[GenerateSerializer]
public class CommunityGalleryIntegrityDto
{
    [Id(0)] public string Algorithm { get; set; } = string.Empty;
    [Id(1)] public string Sha256 { get; set; } = string.Empty;
}

/// <summary>
/// Installation state of a task on this instance; InstalledVersion and Icon stay null when unknown.
/// </summary>
[GenerateSerializer]
public class CommunityGalleryInstallationStateDto
{
    [Id(0)] public bool Installed { get; set; }
    [Id(1)] public bool Enabled { get; set; }
    [Id(2)] public string? InstalledVersion { get; set; }
    [Id(3)] public string? Icon { get; set; }
}

/// <summary>The detail document of one gallery task version.</summary>
[GenerateSerializer]
public class CommunityGalleryTaskDetailDto
{
    [Id(0)] public string TaskId { get; set; } = string.Empty;
    [Id(1)] public string Version { get; set; } = string.Empty;
    [Id(2)] public string? Publisher { get; set; }
    [Id(3)] public string? Source { get; set; }
    [Id(4)] public DateTimeOffset? PublishedAt { get; set; }
    [Id(5)] public Dictionary<string, string> Name { get; set; } = [];
    [Id(6)] public Dictionary<string, string> Summary { get; set; } = [];
    [Id(7)] public Dictionary<string, string> Description { get; set; } = [];
    [Id(8)] public string? Category { get; set; }
    [Id(9)] public List<string> Tags { get; set; } = [];
    [Id(10)] public CommunityGalleryCompatibilityDto Compatibility { get; set; } = new();
    [Id(11)] public List<CommunityGalleryRequirementDto> Requirements { get; set; } = [];
    [Id(12)] public CommunityGalleryResourcesDto Resources { get; set; } = new();
    [Id(13)] public CommunityGalleryPackageDto Package { get; set; } = new();
    [Id(14)] public CommunityGalleryDocumentationDto Documentation { get; set; } = new();
    [Id(15)] public CommunityGalleryLocalizationDto? Localization { get; set; }
    [Id(16)] public string? Icon { get; set; }
}

/// <summary>
/// A typed requirement of a task version; it adds a Type string to the name, command and argument
/// fields of the tool entries.
/// </summary>
[GenerateSerializer]
public class CommunityGalleryRequirementDto
{
    [Id(0)] public string Type { get; set; } = string.Empty;
    [Id(1)] public string Name { get; set; } = string.Empty;
    [Id(2)] public string? Command { get; set; }
    [Id(3)] public List<string> Args { get; set; } = [];
}

/// <summary>
/// Resource references of a task version: optional manifest, backend, frontend and prompts entries,
/// plus locale and store page lists.
/// </summary>
[GenerateSerializer]
public class CommunityGalleryResourcesDto
{
    [Id(0)] public string? Manifest { get; set; }
    [Id(1)] public string? Backend { get; set; }
    [Id(2)] public string? Frontend { get; set; }
    [Id(3)] public string? Prompts { get; set; }
    [Id(4)] public List<string> Locales { get; set; } = [];
    [Id(5)] public List<string> StorePage { get; set; } = [];
}

/// <summary>
/// Package data of a task version; Size is nullable, so an unknown size stays distinct from zero.
/// </summary>
[GenerateSerializer]
public class CommunityGalleryPackageDto
{
    [Id(0)] public string? MediaType { get; set; }
    [Id(1)] public long? Size { get; set; }
    [Id(2)] public string Sha256 { get; set; } = string.Empty;
    [Id(3)] public string? Algorithm { get; set; }
}

/// <summary>
/// Documentation of a task version: store page texts as a string dictionary and a list of external
/// links.
/// </summary>
[GenerateSerializer]
public class CommunityGalleryDocumentationDto
{
    [Id(0)] public Dictionary<string, string> StorePage { get; set; } = [];
    [Id(1)] public List<CommunityGalleryDocumentationLinkDto> External { get; set; } = [];
}

/// <summary>
/// One external documentation link, with a label and a Url held as a plain string.
/// </summary>
[GenerateSerializer]
public class CommunityGalleryDocumentationLinkDto
{
    [Id(0)] public string Label { get; set; } = string.Empty;
    [Id(1)] public string Url { get; set; } = string.Empty;
}

/// <summary>
/// Localization data of a task version: an optional default locale and the supported locale names.
/// </summary>
[GenerateSerializer]
public class CommunityGalleryLocalizationDto
{
    [Id(0)] public string? DefaultLocale { get; set; }
    [Id(1)] public List<string> SupportedLocales { get; set; } = [];
}
