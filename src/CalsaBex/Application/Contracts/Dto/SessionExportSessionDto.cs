/*
 * Carries one session's details for export: identity, title and descriptions, numeric code, type
 * and status, activity, owning project, working directory, metadata, the chat executor and hero,
 * and per-stage executor and hero maps.
 */
using System;
using System.Collections.Generic;
using CalsaBex.Models;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class SessionExportSessionDto
{
    [Id(0)] public SessionId SessionId { get; set; }
    [Id(1)] public string Title { get; set; } = string.Empty;
    [Id(2)] public string? Description { get; set; }
    [Id(3)] public string? ChiefComplaint { get; set; }
    [Id(4)] public int Code { get; set; }
    [Id(5)] public SessionType Type { get; set; }
    [Id(6)] public SessionStatus Status { get; set; }
    /// <summary>
    /// Nullable, so an export can leave activity unknown rather than false.
    /// </summary>
    [Id(7)] public bool? IsActive { get; set; }
    [Id(8)] public DateTime? LastActiveAt { get; set; }
    [Id(9)] public ProjectId? ProjectId { get; set; }
    [Id(10)] public string? ProjectName { get; set; }
    [Id(11)] public string? ProjectPath { get; set; }
    [Id(12)] public bool? IsMonoSpecs { get; set; }
    [Id(13)] public string? ProposalName { get; set; }
    [Id(14)] public string? WorkingDirectory { get; set; }
    [Id(15)] public string? Metadata { get; set; }
    [Id(16)] public AIProviderType? ChatExecutorType { get; set; }
    [Id(17)] public ChatHeroSummaryDto? ChatHero { get; set; }
    /// <summary>
    /// Defaults to null, while StageHeroSelectionMap defaults to an empty dictionary, so readers
    /// must handle null here and may still meet null in the other map when it is set so.
    /// </summary>
    [Id(18)] public Dictionary<string, StageExecutorInfoDto>? StageExecutorMap { get; set; }
    [Id(19)] public Dictionary<string, StageHeroSelectionDto>? StageHeroSelectionMap { get; set; } = new();
}
