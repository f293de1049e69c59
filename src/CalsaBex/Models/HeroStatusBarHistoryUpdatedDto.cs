/*
 * Defines a MessagePack message, derived from SignalRDtoBase, that describes one hero status bar
 * history entry. String keys make each property serialize as a named map entry. Required marks the
 * fields that validation expects, and the required modifier forces object initializers to set
 * them. The constructor sets Type to a versioned event name and clears Target.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json;
using MessagePack;
using KeyAttribute = MessagePack.KeyAttribute;

namespace CalsaBex.Models;

[MessagePackObject]
public class HeroStatusBarHistoryUpdatedDto : SignalRDtoBase
{
    [Required]
    [Key("historyKey")]
    public required string HistoryKey { get; set; }

    [Required]
    [Key("heroId")]
    public required string HeroId { get; set; }

    [Required]
    [Key("heroName")]
    public required string HeroName { get; set; }

    [Key("heroIcon")]
    public string? HeroIcon { get; set; }

    [Required]
    [Key("eventType")]
    public required string EventType { get; set; }

    [Required]
    [Key("occurredAtUtc")]
    public required DateTime OccurredAtUtc { get; set; }

    [Required]
    [Key("sourceCategory")]
    public required string SourceCategory { get; set; }

    [Key("sourceId")]
    public string? SourceId { get; set; }

    [Required]
    [Key("summary")]
    public required string Summary { get; set; }

    [Key("status")]
    public string? Status { get; set; }

    [Key("experienceDelta")]
    public long? ExperienceDelta { get; set; }

    [Key("levelBefore")]
    public int? LevelBefore { get; set; }

    [Key("levelAfter")]
    public int? LevelAfter { get; set; }

    /// <summary>
    /// Raw JSON passed through as is, with no shape declared here; it may be null.
    /// </summary>
    [Key("payload")]
    public JsonElement? Payload { get; set; }

    public HeroStatusBarHistoryUpdatedDto()
    {
        Type = "hero.status.bar.history.updated.v1";
        Target = null;
    }
}
