/*
 * Defines a local skill and its two optional detail records: the metadata of a managed install and
 * the information of a built-in skill. LocalSkillItemDto holds both as nullable members, so one
 * item can carry either, both or neither. Each detail type is serialized by its own Id numbers,
 * separate from the item's.
 */
using System;
using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.Dto;

/// <summary>
/// A skill installed on this machine; Origin is one of LocalSkillOrigins, and BuiltIn is set only for built-in skills.
/// </summary>
[GenerateSerializer]
public class LocalSkillItemDto
{
    [Id(0)] public string Id { get; set; } = string.Empty;
    [Id(1)] public string Name { get; set; } = string.Empty;
    [Id(2)] public string Scope { get; set; } = string.Empty;
    [Id(3)] public string Path { get; set; } = string.Empty;
    [Id(4)] public List<string> Agents { get; set; } = [];
    [Id(5)] public LocalSkillManagedInstallMetadataDto? ManagedInstallMetadata { get; set; }
    [Id(6)] public string Origin { get; set; } = string.Empty;
    [Id(7)] public LocalSkillBuiltInInfoDto? BuiltIn { get; set; }
}

/// <summary>
/// Managed install record: SchemaVersion is a plain int with zero as its default, while Version,
/// NormalizedSkillKey and InstallReference are optional.
/// </summary>
[GenerateSerializer]
public class LocalSkillManagedInstallMetadataDto
{
    [Id(0)] public int SchemaVersion { get; set; }
    [Id(1)] public string SkillId { get; set; } = string.Empty;
    [Id(2)] public string Source { get; set; } = string.Empty;
    [Id(3)] public string SkillSlug { get; set; } = string.Empty;
    [Id(4)] public string? Version { get; set; }
    [Id(5)] public string? NormalizedSkillKey { get; set; }
    [Id(6)] public string? InstallReference { get; set; }
    [Id(7)] public DateTime RecordedAtUtc { get; set; }
}

/// <summary>
/// Only Enabled is non-nullable; every other built-in detail may be null.
/// </summary>
[GenerateSerializer]
public class LocalSkillBuiltInInfoDto
{
    [Id(0)] public bool Enabled { get; set; }
    [Id(1)] public string? Version { get; set; }
    [Id(2)] public string? Source { get; set; }
    [Id(3)] public string? Repository { get; set; }
    [Id(4)] public string? Ref { get; set; }
    [Id(5)] public string? Path { get; set; }
    [Id(6)] public string? ContentHash { get; set; }
}
