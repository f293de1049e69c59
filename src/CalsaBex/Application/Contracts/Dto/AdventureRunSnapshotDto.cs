/*
 * Describes a running adventure as Orleans-serializable data: the run snapshot carries identity,
 * status, scene text keys with fallbacks, cost, start and end times, step counters, a score total
 * and an ordered list of step records, each with its own schedule, text keys, fallbacks,
 * arguments, score change and reveal flag. Both types use numbered field ids and fixed aliases, so
 * existing ids must be kept when fields are added. Nothing here computes one value from another;
 * producers must set counters, totals and steps consistently.
 */
using System;
using System.Collections.Generic;
using Orleans;

namespace CalsaBex.Application.Contracts.Dto;

/// <summary>
/// StepIndex is a stored number, not derived from the step's position in the parent's Steps list,
/// so the two can differ unless the producer keeps them in line.
/// </summary>
[GenerateSerializer]
[Alias("PCode.Application.Contracts.Dto.AdventureRunStepDto")]
public class AdventureRunStepDto
{
    [Id(0)] public int StepIndex { get; set; }
    [Id(1)] public string PluginId { get; set; } = string.Empty;
    [Id(2)] public string PlaylistId { get; set; } = string.Empty;
    [Id(3)] public string SceneId { get; set; } = string.Empty;
    [Id(4)] public string SituationId { get; set; } = string.Empty;
    [Id(5)] public string EventType { get; set; } = string.Empty;
    [Id(6)] public DateTime ScheduledAtUtc { get; set; }
    [Id(7)] public string TitleKey { get; set; } = string.Empty;
    [Id(8)] public string SummaryKey { get; set; } = string.Empty;
    [Id(9)] public string DescriptionKey { get; set; } = string.Empty;
    [Id(10)] public string FallbackTitle { get; set; } = string.Empty;
    [Id(11)] public string FallbackSummary { get; set; } = string.Empty;
    [Id(12)] public string FallbackDescription { get; set; } = string.Empty;
    /// <summary>
    /// Argument names match case-insensitively in the default dictionary; one assigned through the
    /// setter uses its own comparer.
    /// </summary>
    [Id(13)] public Dictionary<string, string> TextArgs { get; set; } =
        new(StringComparer.OrdinalIgnoreCase);
    [Id(14)] public int ScoreDelta { get; set; }
    /// <summary>
    /// IsRevealed is a plain flag with no link to ScheduledAtUtc in this type.
    /// </summary>
    [Id(15)] public bool IsRevealed { get; set; }
}

/// <summary>
/// A whole run at one moment, including all its steps and, once known, its outcome.
/// </summary>
[GenerateSerializer]
[Alias("PCode.Application.Contracts.Dto.AdventureRunSnapshotDto")]
public class AdventureRunSnapshotDto
{
    [Id(0)] public string RunId { get; set; } = string.Empty;
    [Id(1)] public string ProbeId { get; set; } = string.Empty;
    [Id(2)] public string HeroId { get; set; } = string.Empty;
    [Id(3)] public string? HeroName { get; set; }
    /// <summary>
    /// Status is free text; the type places no limit on its values.
    /// </summary>
    [Id(4)] public string Status { get; set; } = string.Empty;
    [Id(5)] public string PluginId { get; set; } = string.Empty;
    [Id(6)] public string StyleId { get; set; } = string.Empty;
    [Id(7)] public string SceneId { get; set; } = string.Empty;
    [Id(8)] public string SceneTitleKey { get; set; } = string.Empty;
    [Id(9)] public string SceneSummaryKey { get; set; } = string.Empty;
    [Id(10)] public string SceneDescriptionKey { get; set; } = string.Empty;
    [Id(11)] public string FallbackTitle { get; set; } = string.Empty;
    [Id(12)] public string FallbackSummary { get; set; } = string.Empty;
    [Id(13)] public string FallbackDescription { get; set; } = string.Empty;
    [Id(14)] public long CostPowerM { get; set; }
    [Id(15)] public DateTime StartedAtUtc { get; set; }
    [Id(16)] public DateTime EndsAtUtc { get; set; }
    /// <summary>
    /// CurrentStepIndex and TotalSteps are kept apart from Steps.Count, so adding or removing list
    /// entries does not change them.
    /// </summary>
    [Id(17)] public int CurrentStepIndex { get; set; }
    [Id(18)] public int TotalSteps { get; set; }
    [Id(19)] public int ScoreTotal { get; set; }
    [Id(20)] public Dictionary<string, string> TextArgs { get; set; } =
        new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Each new snapshot gets its own empty list, so instances never share a step list by default.
    /// </summary>
    [Id(21)] public List<AdventureRunStepDto> Steps { get; set; } = [];
    [Id(22)] public AdventureOutcomeDto? FinalOutcome { get; set; }
    /// <summary>
    /// Both result fields are nullable, so a snapshot without a result leaves them null rather than
    /// holding a default time.
    /// </summary>
    [Id(23)] public DateTime? ResultRevealAtUtc { get; set; }
}
