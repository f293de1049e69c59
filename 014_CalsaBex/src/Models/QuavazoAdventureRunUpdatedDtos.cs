using System.ComponentModel.DataAnnotations;

namespace CalsaBex.Models;

/// <summary>
/// Sends the whole run state whenever it changes.
/// </summary>
public class AdventureRunSnapshotUpdatedDto : SignalRDtoBase
{
    [Required]
    public required AdventureRunSignalRDto Run { get; set; }

    public AdventureRunSnapshotUpdatedDto()
    {
        Type = "quavazo.adventure.run.snapshot.updated.v1";
        Target = null;
    }
}

/// <summary>
/// Carries both the updated step and the run it belongs to, so a client can refresh both from one
/// message.
/// </summary>
public class AdventureRunStepUpdatedDto : SignalRDtoBase
{
    [Required]
    public required AdventureRunSignalRDto Run { get; set; }

    [Required]
    public required AdventureRunStepSignalRDto Step { get; set; }

    public AdventureRunStepUpdatedDto()
    {
        Type = "quavazo.adventure.run.step.updated.v1";
        Target = null;
    }
}

/// <summary>
/// Sent when a run completes. FinalOutcome on the run is expected to be filled for this message.
/// </summary>
public class AdventureRunCompletedDto : SignalRDtoBase
{
    [Required]
    public required AdventureRunSignalRDto Run { get; set; }

    public AdventureRunCompletedDto()
    {
        Type = "quavazo.adventure.run.completed.v1";
        Target = null;
    }
}

/// <summary>
/// Shared run shape used by all three run messages.
/// </summary>
public class AdventureRunSignalRDto
{
    [Required]
    public required string RunId { get; set; }
    [Required]
    public required string ProbeId { get; set; }
    [Required]
    public required string HeroId { get; set; }
    public string? HeroName { get; set; }
    [Required]
    public required string Status { get; set; }
    [Required]
    public required string PluginId { get; set; }
    [Required]
    public required string StyleId { get; set; }
    [Required]
    public required string SceneId { get; set; }
    [Required]
    public required string SceneTitleKey { get; set; }
    [Required]
    public required string SceneSummaryKey { get; set; }
    [Required]
    public required string SceneDescriptionKey { get; set; }
    [Required]
    public required string FallbackTitle { get; set; }
    [Required]
    public required string FallbackSummary { get; set; }
    [Required]
    public required string FallbackDescription { get; set; }
    [Required]
    public required long CostPowerM { get; set; }
    [Required]
    public required DateTime StartedAtUtc { get; set; }
    [Required]
    public required DateTime EndsAtUtc { get; set; }
    /// <summary>
    /// The meaning of CurrentStepIndex relative to TotalSteps (zero- or one-based) is not fixed
    /// here. It must match StepIndex in the step items.
    /// </summary>
    [Required]
    public required int CurrentStepIndex { get; set; }
    [Required]
    public required int TotalSteps { get; set; }
    [Required]
    public required int ScoreTotal { get; set; }
    public Dictionary<string, string> TextArgs { get; set; } = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Defaults to empty rather than null, so clients can iterate without a null check.
    /// </summary>
    public List<AdventureRunStepSignalRDto> Steps { get; set; } = [];
    /// <summary>
    /// Null while the run has no outcome yet.
    /// </summary>
    public AdventureOutcomeSignalRDto? FinalOutcome { get; set; }
}

public class AdventureRunStepSignalRDto
{
    [Required]
    public required int StepIndex { get; set; }
    [Required]
    public required string PluginId { get; set; }
    [Required]
    public required string PlaylistId { get; set; }
    [Required]
    public required string SceneId { get; set; }
    [Required]
    public required string SituationId { get; set; }
    [Required]
    public required string EventType { get; set; }
    [Required]
    public required DateTime ScheduledAtUtc { get; set; }
    [Required]
    public required string TitleKey { get; set; }
    [Required]
    public required string SummaryKey { get; set; }
    [Required]
    public required string DescriptionKey { get; set; }
    [Required]
    public required string FallbackTitle { get; set; }
    [Required]
    public required string FallbackSummary { get; set; }
    [Required]
    public required string FallbackDescription { get; set; }
    [Required]
    public required int ScoreDelta { get; set; }
    /// <summary>
    /// When false, clients may hide the step's text before it is revealed.
    /// </summary>
    [Required]
    public required bool IsRevealed { get; set; }
    public Dictionary<string, string> TextArgs { get; set; } = new(StringComparer.OrdinalIgnoreCase);
}

public class AdventureOutcomeSignalRDto
{
    [Required]
    public required string PluginId { get; set; }
    [Required]
    public required string PlaylistId { get; set; }
    [Required]
    public required string OutcomeFlavorId { get; set; }
    [Required]
    public required string ResultTier { get; set; }
    [Required]
    public required string CompletionKey { get; set; }
    [Required]
    public required string FallbackCompletion { get; set; }
    /// <summary>
    /// XpDelta may differ from RequestedXpDelta. WasClampedToLevelFloor marks the case where the
    /// change was limited so the level does not drop.
    /// </summary>
    [Required]
    public required long XpDelta { get; set; }
    [Required]
    public required long RequestedXpDelta { get; set; }
    [Required]
    public required int ScoreTotal { get; set; }
    [Required]
    public required int DurationSeconds { get; set; }
    [Required]
    public required bool WasClampedToLevelFloor { get; set; }
    /// <summary>
    /// The level-progress fields are nullable and may be absent together when level data is
    /// unavailable.
    /// </summary>
    public int? CurrentLevel { get; set; }
    public long? CurrentLevelStartExperience { get; set; }
    public long? NextLevelExperience { get; set; }
    public long? TotalExperienceAfter { get; set; }
    public long? RemainingExperienceToNextLevel { get; set; }
    public Dictionary<string, string> TextArgs { get; set; } = new(StringComparer.OrdinalIgnoreCase);
}
