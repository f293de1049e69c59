/*
 * Defines the messages for adventure run progress, and the run, step and outcome shapes they
 * carry. Three envelope classes derive from SignalRDtoBase and differ only in their fixed Type
 * name and payload. The snapshot update and the completion each carry a run, while the step update
 * carries the run together with a single step. All classes use string MessagePack keys, so each
 * property travels as a named map entry. Every TextArgs map starts empty and matches keys ignoring
 * case.
 */
using System.ComponentModel.DataAnnotations;
using MessagePack;
using KeyAttribute = MessagePack.KeyAttribute;

namespace CalsaBex.Models;

/// <summary>
/// Carries the full run state. As in the other two envelopes, the constructor sets a versioned Type
/// and clears Target.
/// </summary>
[MessagePackObject]
public class AdventureRunSnapshotUpdatedDto : SignalRDtoBase
{
    [Required]
    [Key("run")]
    public required AdventureRunSignalRDto Run { get; set; }

    public AdventureRunSnapshotUpdatedDto()
    {
        Type = "quavazo.adventure.run.snapshot.updated.v1";
        Target = null;
    }
}

/// <summary>
/// Carries the run alongside one step, so a receiver gets the step and the run state together in a
/// single message.
/// </summary>
[MessagePackObject]
public class AdventureRunStepUpdatedDto : SignalRDtoBase
{
    [Required]
    [Key("run")]
    public required AdventureRunSignalRDto Run { get; set; }

    [Required]
    [Key("step")]
    public required AdventureRunStepSignalRDto Step { get; set; }

    public AdventureRunStepUpdatedDto()
    {
        Type = "quavazo.adventure.run.step.updated.v1";
        Target = null;
    }
}

/// <summary>
/// Has the same shape as the snapshot message; only the Type name marks the run as completed.
/// </summary>
[MessagePackObject]
public class AdventureRunCompletedDto : SignalRDtoBase
{
    [Required]
    [Key("run")]
    public required AdventureRunSignalRDto Run { get; set; }

    public AdventureRunCompletedDto()
    {
        Type = "quavazo.adventure.run.completed.v1";
        Target = null;
    }
}

/// <summary>
/// Run state shared by all three envelopes: identity, scene text as keys with fallback strings,
/// timing, step counters and score, plus the step list and an optional outcome.
/// </summary>
[MessagePackObject]
public class AdventureRunSignalRDto
{
    [Required]
    [Key("runId")]
    public required string RunId { get; set; }
    [Required]
    [Key("probeId")]
    public required string ProbeId { get; set; }
    [Required]
    [Key("heroId")]
    public required string HeroId { get; set; }
    [Key("heroName")]
    public string? HeroName { get; set; }
    [Required]
    [Key("status")]
    public required string Status { get; set; }
    [Required]
    [Key("pluginId")]
    public required string PluginId { get; set; }
    [Required]
    [Key("styleId")]
    public required string StyleId { get; set; }
    [Required]
    [Key("sceneId")]
    public required string SceneId { get; set; }
    [Required]
    [Key("sceneTitleKey")]
    public required string SceneTitleKey { get; set; }
    [Required]
    [Key("sceneSummaryKey")]
    public required string SceneSummaryKey { get; set; }
    [Required]
    [Key("sceneDescriptionKey")]
    public required string SceneDescriptionKey { get; set; }
    [Required]
    [Key("fallbackTitle")]
    public required string FallbackTitle { get; set; }
    [Required]
    [Key("fallbackSummary")]
    public required string FallbackSummary { get; set; }
    [Required]
    [Key("fallbackDescription")]
    public required string FallbackDescription { get; set; }
    [Required]
    [Key("costPowerM")]
    public required long CostPowerM { get; set; }
    [Required]
    [Key("startedAtUtc")]
    public required DateTime StartedAtUtc { get; set; }
    [Required]
    [Key("endsAtUtc")]
    public required DateTime EndsAtUtc { get; set; }
    [Required]
    [Key("currentStepIndex")]
    public required int CurrentStepIndex { get; set; }
    [Required]
    [Key("totalSteps")]
    public required int TotalSteps { get; set; }
    [Required]
    [Key("scoreTotal")]
    public required int ScoreTotal { get; set; }
    [Key("textArgs")]
    public Dictionary<string, string> TextArgs { get; set; } = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Starts as an empty list rather than null.
    /// </summary>
    [Key("steps")]
    public List<AdventureRunStepSignalRDto> Steps { get; set; } = [];
    /// <summary>
    /// Nullable and unset by default, so receivers must handle a run with no outcome attached.
    /// </summary>
    [Key("finalOutcome")]
    public AdventureOutcomeSignalRDto? FinalOutcome { get; set; }
}

/// <summary>
/// One step of a run, identified by StepIndex. Each step has its own scene and situation ids,
/// scheduled time, score change and reveal flag, with text given as keys plus fallback strings.
/// </summary>
[MessagePackObject]
public class AdventureRunStepSignalRDto
{
    [Required]
    [Key("stepIndex")]
    public required int StepIndex { get; set; }
    [Required]
    [Key("pluginId")]
    public required string PluginId { get; set; }
    [Required]
    [Key("playlistId")]
    public required string PlaylistId { get; set; }
    [Required]
    [Key("sceneId")]
    public required string SceneId { get; set; }
    [Required]
    [Key("situationId")]
    public required string SituationId { get; set; }
    [Required]
    [Key("eventType")]
    public required string EventType { get; set; }
    [Required]
    [Key("scheduledAtUtc")]
    public required DateTime ScheduledAtUtc { get; set; }
    [Required]
    [Key("titleKey")]
    public required string TitleKey { get; set; }
    [Required]
    [Key("summaryKey")]
    public required string SummaryKey { get; set; }
    [Required]
    [Key("descriptionKey")]
    public required string DescriptionKey { get; set; }
    [Required]
    [Key("fallbackTitle")]
    public required string FallbackTitle { get; set; }
    [Required]
    [Key("fallbackSummary")]
    public required string FallbackSummary { get; set; }
    [Required]
    [Key("fallbackDescription")]
    public required string FallbackDescription { get; set; }
    [Required]
    [Key("scoreDelta")]
    public required int ScoreDelta { get; set; }
    [Required]
    [Key("isRevealed")]
    public required bool IsRevealed { get; set; }
    [Key("textArgs")]
    public Dictionary<string, string> TextArgs { get; set; } = new(StringComparer.OrdinalIgnoreCase);
}

/// <summary>
/// Result attached to a run as FinalOutcome: result tier, completion text, score total, duration
/// and experience figures.
/// </summary>
[MessagePackObject]
public class AdventureOutcomeSignalRDto
{
    [Required]
    [Key("pluginId")]
    public required string PluginId { get; set; }
    [Required]
    [Key("playlistId")]
    public required string PlaylistId { get; set; }
    [Required]
    [Key("outcomeFlavorId")]
    public required string OutcomeFlavorId { get; set; }
    [Required]
    [Key("resultTier")]
    public required string ResultTier { get; set; }
    [Required]
    [Key("completionKey")]
    public required string CompletionKey { get; set; }
    [Required]
    [Key("fallbackCompletion")]
    public required string FallbackCompletion { get; set; }
    /// <summary>
    /// XpDelta and RequestedXpDelta are sent as separate values alongside WasClampedToLevelFloor,
    /// and nothing in this class derives one from the other.
    /// </summary>
    [Required]
    [Key("xpDelta")]
    public required long XpDelta { get; set; }
    [Required]
    [Key("requestedXpDelta")]
    public required long RequestedXpDelta { get; set; }
    [Required]
    [Key("scoreTotal")]
    public required int ScoreTotal { get; set; }
    [Required]
    [Key("durationSeconds")]
    public required int DurationSeconds { get; set; }
    [Required]
    [Key("wasClampedToLevelFloor")]
    public required bool WasClampedToLevelFloor { get; set; }
    /// <summary>
    /// These level and experience fields are nullable and may be absent, unlike the required fields
    /// above them.
    /// </summary>
    [Key("currentLevel")]
    public int? CurrentLevel { get; set; }
    [Key("currentLevelStartExperience")]
    public long? CurrentLevelStartExperience { get; set; }
    [Key("nextLevelExperience")]
    public long? NextLevelExperience { get; set; }
    [Key("totalExperienceAfter")]
    public long? TotalExperienceAfter { get; set; }
    [Key("remainingExperienceToNextLevel")]
    public long? RemainingExperienceToNextLevel { get; set; }
    [Key("textArgs")]
    public Dictionary<string, string> TextArgs { get; set; } = new(StringComparer.OrdinalIgnoreCase);
}
