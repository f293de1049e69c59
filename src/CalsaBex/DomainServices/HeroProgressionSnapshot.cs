/*
 * Two immutable records describe a hero's experience and level state. HeroProgressionSnapshot
 * names the hero, and HeroProgressionWriteModel carries the same values without a hero id.
 */
using System;
using CalsaBex.Models;

namespace CalsaBex.DomainServices;
/// <summary>
/// Being a record, two snapshots compare equal when all their members match.
/// </summary>
public sealed record HeroProgressionSnapshot
{
	public required HeroId HeroId { get; init; }
	public required long TotalExperience { get; init; }
	public required int CurrentLevel { get; init; }
	public required long CurrentLevelStartExperience { get; init; }
	public required long NextLevelExperience { get; init; }
	public required long LastExperienceGain { get; init; }
	public DateTime? LastExperienceGainAtUtc { get; init; }
}

/// <summary>
/// Has every progression member of the snapshot except HeroId, so the hero is identified outside
/// it.
/// </summary>
public sealed record HeroProgressionWriteModel
{
	public required long TotalExperience { get; init; }
	public required int CurrentLevel { get; init; }
	public required long CurrentLevelStartExperience { get; init; }
	public required long NextLevelExperience { get; init; }
	public required long LastExperienceGain { get; init; }
	public DateTime? LastExperienceGainAtUtc { get; init; }
}
