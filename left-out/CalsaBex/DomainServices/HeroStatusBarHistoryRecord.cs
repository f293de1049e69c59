using System;
using Orleans;

namespace CalsaBex.DomainServices;

/// <summary>
/// A single transaction row written to hero history grain storage.
/// One row per event only — no aggregation of multiple game actions into a single record.
/// </summary>
[GenerateSerializer]
public class HeroStatusBarHistoryRecord
{
    /// <summary>
    /// Orleans serializer ids identify each field in stored rows; keep every existing id unchanged
    /// and give new fields a fresh number.
    /// </summary>
    [Id(0)]
    public string HistoryKey { get; init; } = "";

    [Id(1)]
    public string? HeroId { get; init; }

    [Id(2)]
    public string? HeroName { get; init; }

    [Id(3)]
    public string? HeroIcon { get; init; }

    [Id(4)]
    public HeroHistoryEventType EventType { get; init; }

    [Id(5)]
    public DateTime OccurredAtUtc { get; init; }

    [Id(6)]
    public string? SourceCategory { get; init; }

    [Id(7)]
    public string? SourceId { get; init; }

    [Id(8)]
    public string? Summary { get; init; }

    [Id(9)]
    public string? Status { get; init; }

    /// <summary>
    /// Null when the event grants no experience; level fields likewise stay null for events without
    /// a level change.
    /// </summary>
    [Id(10)]
    public long? ExperienceDelta { get; init; }

    [Id(11)]
    public int? LevelBefore { get; init; }

    [Id(12)]
    public int? LevelAfter { get; init; }

    [Id(13)]
    public string? PayloadJson { get; init; }
}
