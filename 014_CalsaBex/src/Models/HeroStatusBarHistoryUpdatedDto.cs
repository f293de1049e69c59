using System.ComponentModel.DataAnnotations;
using System.Text.Json;

namespace CalsaBex.Models;

/// <summary>
/// Pushes one hero status history entry. The optional fields depend on EventType.
/// </summary>
public class HeroStatusBarHistoryUpdatedDto : SignalRDtoBase
{
    [Required]
    public required string HistoryKey { get; set; }

    [Required]
    public required string HeroId { get; set; }

    [Required]
    public required string HeroName { get; set; }

    public string? HeroIcon { get; set; }

    [Required]
    public required string EventType { get; set; }

    [Required]
    public required DateTime OccurredAtUtc { get; set; }

    [Required]
    public required string SourceCategory { get; set; }

    public string? SourceId { get; set; }

    [Required]
    public required string Summary { get; set; }

    public string? Status { get; set; }

    /// <summary>
    /// ExperienceDelta and the level fields are nullable for events that do not change experience.
    /// </summary>
    public long? ExperienceDelta { get; set; }

    public int? LevelBefore { get; set; }

    public int? LevelAfter { get; set; }

    /// <summary>
    /// Free-form JSON passed through without a fixed schema. Null when there is no extra data.
    /// </summary>
    public JsonElement? Payload { get; set; }

    public HeroStatusBarHistoryUpdatedDto()
    {
        Type = "hero.status.bar.history.updated.v1";
        Target = null;
    }
}
