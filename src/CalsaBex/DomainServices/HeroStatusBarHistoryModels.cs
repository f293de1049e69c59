/*
 * Orleans-serializable models for a hero's status bar history. Each HeroStatusBarHistoryRecord
 * describes one event with its hero, source, summary and optional experience and level changes. A
 * snapshot groups records with the time it was generated, and HeroRealtimeDashboardLatestEvent
 * holds the same event fields without hero id, name and icon.
 */
using System;
using System.Collections.Generic;
using Orleans;

namespace CalsaBex.DomainServices;

[GenerateSerializer]
public sealed class HeroStatusBarHistoryRecord
{
	/// <summary>
	/// These Orleans member Ids must stay stable for data that is already serialized.
	/// </summary>
	[Id(0)]
	public required string HistoryKey { get; init; }

	[Id(1)]
	public required string HeroId { get; init; }

	[Id(2)]
	public string? HeroName { get; init; }

	[Id(3)]
	public string? HeroIcon { get; init; }

	[Id(4)]
	public required HeroHistoryEventType EventType { get; init; }

	[Id(5)]
	public DateTime OccurredAtUtc { get; init; }

	[Id(6)]
	public required string SourceCategory { get; init; }

	[Id(7)]
	public string? SourceId { get; init; }

	[Id(8)]
	public required string Summary { get; init; }

	[Id(9)]
	public string? Status { get; init; }

	[Id(10)]
	public long? ExperienceDelta { get; init; }

	[Id(11)]
	public int? LevelBefore { get; init; }

	[Id(12)]
	public int? LevelAfter { get; init; }

	[Id(13)]
	public string? PayloadJson { get; init; }
}

[GenerateSerializer]
public sealed class HeroStatusBarHistorySnapshot
{
	[Id(0)]
	public DateTime GeneratedAtUtc { get; init; }

	/// <summary>
	/// Starts as an empty list rather than null, so a snapshot built without Items can be
	/// enumerated at once.
	/// </summary>
	[Id(1)]
	public List<HeroStatusBarHistoryRecord> Items { get; init; } = [];
}

[GenerateSerializer]
public sealed class HeroRealtimeDashboardLatestEvent
{
	/// <summary>
	/// Ids here are numbered apart from the record's. HistoryKey is 0 and EventType 1 in both, but
	/// Summary is 5 here and 8 in the record.
	/// </summary>
	[Id(0)]
	public required string HistoryKey { get; init; }

	[Id(1)]
	public required HeroHistoryEventType EventType { get; init; }

	[Id(2)]
	public DateTime OccurredAtUtc { get; init; }

	[Id(3)]
	public required string SourceCategory { get; init; }

	[Id(4)]
	public string? SourceId { get; init; }

	[Id(5)]
	public required string Summary { get; init; }

	[Id(6)]
	public string? Status { get; init; }

	[Id(7)]
	public long? ExperienceDelta { get; init; }

	[Id(8)]
	public int? LevelBefore { get; init; }

	[Id(9)]
	public int? LevelAfter { get; init; }

	[Id(10)]
	public string? PayloadJson { get; init; }
}
