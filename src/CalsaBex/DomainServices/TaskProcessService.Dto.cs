/*
 * Plain summary of a hero's level and experience figures, with no serialization attributes.
 */
namespace CalsaBex.DomainServices;

public sealed class HeroProgressionSummary
{
	/// <summary>
	/// Defaults to level 1 when not set, while the numeric members default to zero.
	/// </summary>
	public int CurrentLevel { get; init; } = 1;
	public long TotalExperience { get; init; }
	public long CurrentLevelStartExperience { get; init; }
	public long NextLevelExperience { get; init; }
	public double ExperienceProgressPercent { get; init; }
	public long RemainingExperienceToNextLevel { get; init; }
}
