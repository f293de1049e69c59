/*
 * Carries a hero's identity, level and experience figures as read-only input to the adventure
 * engine, which uses them to limit experience losses; BranchStates keys compare
 * case-insensitively.
 */
namespace CalsaBex.Application;

public sealed class AdventureHeroContext
{
    public required string HeroId { get; init; }

    public required string HeroName { get; init; }

    public string? HeroIcon { get; init; }

    public int CurrentLevel { get; init; }

    public long TotalExperience { get; init; }

    public long CurrentLevelStartExperience { get; init; }

    public long? NextLevelExperience { get; init; }

    public long? RemainingExperienceToNextLevel { get; init; }

    public IReadOnlyDictionary<string, string> BranchStates { get; init; } =
        new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
}
