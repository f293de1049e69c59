/*
 * Carries a user skill base to the gallery as Orleans-serialized data. The base record holds its
 * folder, status and counts, plus two nested lists: one of skills, each with its own problems, and
 * one of scan issues. Every list starts empty rather than null, so a base without skills or issues
 * still serializes as empty lists.
 */
using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.Dto;

/// <summary>
/// A user skill base as the gallery shows it: its folder, its availability (UserSkillBaseStatuses) and the skills
/// its last scan found.
/// </summary>
[GenerateSerializer]
public class UserSkillBaseDto
{
    [Id(0)] public string Id { get; set; } = string.Empty;
    [Id(1)] public string Label { get; set; } = string.Empty;
    [Id(2)] public string Path { get; set; } = string.Empty;
    [Id(3)] public string Status { get; set; } = string.Empty;
    [Id(4)] public string? StatusReason { get; set; }
    [Id(5)] public string? StatusMessage { get; set; }
    [Id(6)] public List<UserSkillDto> Skills { get; set; } = [];
    [Id(7)] public bool SkillsTruncated { get; set; }
    [Id(8)] public List<string> ExcludedFolders { get; set; } = [];
    [Id(9)] public int TotalSkills { get; set; }
    [Id(10)] public int ReadySkills { get; set; }
    [Id(11)] public int FailedSkills { get; set; }
    /// <summary>
    /// The Id numbers name fields on the wire. A new field here takes Id(13), the next free number,
    /// and existing numbers must not be reused or changed.
    /// </summary>
    [Id(12)] public List<UserSkillBaseScanIssueDto> ScanIssues { get; set; } = [];
}

/// <summary>
/// One skill folder of a user skill base; Status is one of UserSkillStatuses.
/// </summary>
[GenerateSerializer]
public class UserSkillDto
{
    [Id(0)] public string Slug { get; set; } = string.Empty;
    [Id(1)] public string Name { get; set; } = string.Empty;
    [Id(2)] public string? Description { get; set; }
    [Id(3)] public bool Enabled { get; set; }
    [Id(4)] public string Status { get; set; } = string.Empty;
    [Id(5)] public string? ConflictsWith { get; set; }
    [Id(6)] public List<UserSkillProblemDto> Problems { get; set; } = [];
    [Id(7)] public string Id { get; set; } = string.Empty;
    [Id(8)] public string Path { get; set; } = string.Empty;
}

[GenerateSerializer]
public class UserSkillProblemDto
{
    [Id(0)] public string Code { get; set; } = string.Empty;
    [Id(1)] public string Message { get; set; } = string.Empty;
}

/// <summary>
/// A scan issue records only a path and a code, with no message, unlike UserSkillProblemDto.
/// </summary>
[GenerateSerializer]
public class UserSkillBaseScanIssueDto
{
    [Id(0)] public string Path { get; set; } = string.Empty;
    [Id(1)] public string Code { get; set; } = string.Empty;
}
