/*
 * Plain init-only shapes describing a built-in skill: its identity, key and value metadata, where
 * it came from, its file listing and its body text. The top-level type nests the other three, and
 * its strings and collections start empty rather than null.
 */
using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.Dto;

/// <summary>
/// Full executable-bundle details for a skill supplied by the enabled
/// official preset. The owning preset is backend-internal metadata, so it is
/// intentionally not represented in this DTO.
/// </summary>
public sealed class BuiltInSkillDetailDto
{
    public string Slug { get; init; } = string.Empty;

    public string Name { get; init; } = string.Empty;

    public string Description { get; init; } = string.Empty;

    public string? Version { get; init; }

    public bool Enabled { get; init; }

    public List<BuiltInSkillMetadataPairDto> Metadata { get; init; } = new();

    public BuiltInSkillDetailSourceDto Source { get; init; } = new();

    public string? ContentHash { get; init; }

    /// <summary>
    /// FileCount is a stored value, not computed from Files, so the two agree only if whoever fills
    /// the DTO keeps them in step.
    /// </summary>
    public int FileCount { get; init; }

    public long TotalSizeBytes { get; init; }

    public bool FilesTruncated { get; init; }

    public List<BuiltInSkillFileEntryDto> Files { get; init; } = new();

    public List<string> LicenseFiles { get; init; } = new();

    public string Body { get; init; } = string.Empty;

    public bool BodyTruncated { get; init; }

    /// <summary>
    /// BodySizeBytes is set apart from the Body string, so it can report a size that does not match
    /// how much of Body is present.
    /// </summary>
    public long BodySizeBytes { get; init; }
}

/// <summary>
/// Metadata is a list of these pairs rather than a dictionary, so it keeps order and allows
/// duplicate keys.
/// </summary>
public sealed class BuiltInSkillMetadataPairDto
{
    public string Key { get; init; } = string.Empty;

    public string Value { get; init; } = string.Empty;
}

/// <summary>
/// Every source field is nullable, so a source with nothing known about its origin has all of them
/// null.
/// </summary>
public sealed class BuiltInSkillDetailSourceDto
{
    public string? Type { get; init; }

    public string? Repository { get; init; }

    public string? Ref { get; init; }

    public string? Path { get; init; }

    public string? Url { get; init; }
}

public sealed class BuiltInSkillFileEntryDto
{
    public string Path { get; init; } = string.Empty;

    public long SizeBytes { get; init; }
}
