/*
 * Orleans-serializable shapes for git working-tree status: per-file entries, a branch and remote
 * summary, and a small dirty flag. Each property carries an explicit Id, and Orleans matches
 * fields by that number, so the gaps between Ids are harmless but an Id must not be renumbered or
 * given to a different property.
 */
using Orleans;
using System;
using System.ComponentModel.DataAnnotations;

namespace CalsaBex.DomainServices;

[GenerateSerializer]
[Alias("PCode.DomainServices.GitFileStatusDto")]
public class GitFileStatusDto
{
    [Id(0)]
    public string Path { get; set; } = string.Empty;

    [Id(1)]
    public string Status { get; set; } = string.Empty;

    [Id(2)]
    public bool Staged { get; set; }

    [Id(3)]
    public string OldPath { get; set; }

    [Id(4)]
    public DateTime LastModifiedTime { get; set; }

    /// <summary>
    /// The line counts and the binary flag are nullable, so "not set" stays distinct from a real
    /// zero or false.
    /// </summary>
    [Id(5)]
    public int? AddedLineCount { get; set; }

    [Id(6)]
    public int? DeletedLineCount { get; set; }

    [Id(7)]
    public bool? IsBinary { get; set; }
}

[GenerateSerializer]
[Alias("PCode.DomainServices.GitStatusDto")]
public class GitStatusDto
{
    [Id(0)]
    public string Branch { get; set; } = string.Empty;

    [Id(4)]
    public string RemoteUrl { get; set; }

    [Id(5)]
    public string RemoteHost { get; set; }

    [Id(6)]
    public bool? IsGitHubRemote { get; set; }

    /// <summary>
    /// Starts as "direct" unless a producer sets another source, and this default also applies when
    /// an incoming payload omits the field.
    /// </summary>
    [Id(9)]
    public string StatusSource { get; set; } = "direct";

    [Id(10)]
    public bool ServedStaleSnapshot { get; set; }

    [Id(11)]
    public DateTime RefreshedAtUtc { get; set; }

    [Id(14)]
    public bool HasUncommittedChanges { get; set; }
}

[GenerateSerializer]
[Alias("PCode.DomainServices.GitDirtyFlag")]
public class GitDirtyFlag
{
    [Id(0)]
    public bool HasChanges { get; set; }

    [Id(1)]
    public string Branch { get; set; }

    /// <summary>
    /// Uses the same "direct" default as the full status type.
    /// </summary>
    [Id(2)]
    public string StatusSource { get; set; } = "direct";

    [Id(3)]
    public string ErrorMessage { get; set; }
}
