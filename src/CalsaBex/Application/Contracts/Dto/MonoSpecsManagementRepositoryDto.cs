/*
 * Members with Id 0 to 9 hold the repository as configured, and members with Id 10 to 18 hold the
 * state of its checkout. Metadata uses the same flattened entry type as the project-level
 * management view.
 */
using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.Dto;

/// <summary>
/// One configured repository of a MonoSpecs project and the git state of its checkout.
/// </summary>
[GenerateSerializer]
public class MonoSpecsManagementRepositoryDto
{
    [Id(0)] public string Name { get; set; } = string.Empty;
    [Id(1)] public string? Code { get; set; }
    [Id(2)] public string Path { get; set; } = string.Empty;
    [Id(3)] public string? Url { get; set; }
    [Id(4)] public string? DisplayName { get; set; }
    [Id(5)] public string? Type { get; set; }
    [Id(6)] public string? Icon { get; set; }
    [Id(7)] public bool Optional { get; set; }
    [Id(8)] public List<string> Tags { get; set; } = [];
    [Id(9)] public List<MonoSpecsManagementMetadataEntryDto> Metadata { get; set; } = [];
    [Id(10)] public bool IsValidGitRepo { get; set; }
    [Id(11)] public string? Branch { get; set; }
    [Id(12)] public bool HasUncommittedChanges { get; set; }
    [Id(13)] public int UnpushedCommitCount { get; set; }
    [Id(14)] public bool HasTrackingBranch { get; set; }
    [Id(15)] public string? TrackingBranch { get; set; }
    /// <summary>
    /// AheadCount and BehindCount are separate counts, so a checkout can be both ahead and behind.
    /// SyncState is a free string.
    /// </summary>
    [Id(16)] public int AheadCount { get; set; }
    [Id(17)] public int BehindCount { get; set; }
    [Id(18)] public string? SyncState { get; set; }
}
