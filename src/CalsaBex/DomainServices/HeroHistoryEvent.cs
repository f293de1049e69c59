/*
 * Carries one hero history event as an Orleans-serializable record: its hero, type, time and
 * source, a summary, and an optional status, experience and level change, payload and dedupe key.
 */
namespace CalsaBex.DomainServices;

/// <summary>
/// One stored hero history event, as read back from the history store.
/// </summary>
[GenerateSerializer]
public sealed class HeroHistoryEvent
{
    /// <summary>
    /// Each Id number names its field in the serialized form, so keep them unique and unchanged.
    /// </summary>
    [Id(0)]
    public long Id { get; set; }

    [Id(1)]
    public string HeroId { get; set; } = string.Empty;

    [Id(2)]
    public HeroHistoryEventType EventType { get; set; }

    [Id(3)]
    public DateTime OccurredAtUtc { get; set; }

    [Id(4)]
    public string SourceCategory { get; set; } = string.Empty;

    [Id(5)]
    public string? SourceId { get; set; }

    [Id(6)]
    public string Summary { get; set; } = string.Empty;

    [Id(7)]
    public string? Status { get; set; }

    [Id(8)]
    public long? ExperienceDelta { get; set; }

    [Id(9)]
    public int? LevelBefore { get; set; }

    [Id(10)]
    public int? LevelAfter { get; set; }

    [Id(11)]
    public string? PayloadJson { get; set; }

    [Id(12)]
    public string? DedupeKey { get; set; }
}
