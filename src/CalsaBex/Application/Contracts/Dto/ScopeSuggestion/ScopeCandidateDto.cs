/*
 * Describes one candidate scope item, identified by Kind and Id, with an optional path,
 * description, hint, avoid text and owner project, a keyword list, and whether it can be edited.
 */
using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.Dto.ScopeSuggestion;

[GenerateSerializer]
public class ScopeCandidateDto
{
    [Id(0)] public string Kind { get; set; } = string.Empty;
    [Id(1)] public string Id { get; set; } = string.Empty;
    [Id(2)] public string Name { get; set; } = string.Empty;
    [Id(3)] public string? Path { get; set; }
    [Id(4)] public string? Description { get; set; }
    [Id(5)] public bool CanEdit { get; set; }
    [Id(6)] public string? Hint { get; set; }
    [Id(7)] public List<string> Keywords { get; set; } = [];
    [Id(8)] public string? Avoid { get; set; }
    [Id(9)] public string? OwnerProjectId { get; set; }
    [Id(10)] public string? OwnerProjectName { get; set; }
    /// <summary>
    /// Each Has flag stands beside one nullable field, and nothing in this type keeps a flag and
    /// its field in step, so whoever fills the object must set both.
    /// </summary>
    [Id(11)] public bool HasPath { get; set; }
    [Id(12)] public bool HasDescription { get; set; }
    [Id(13)] public bool HasHint { get; set; }
    [Id(14)] public bool HasAvoid { get; set; }
    [Id(15)] public bool HasOwnerProjectId { get; set; }
    [Id(16)] public bool HasOwnerProjectName { get; set; }
}
