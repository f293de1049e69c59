/*
 * Declares the kinds of hero history events and string constants that label where such an event
 * came from.
 */
namespace CalsaBex.DomainServices;

/// <summary>
/// Members have no explicit values, so their numbers follow declaration order; inserting or
/// reordering members shifts them.
/// </summary>
public enum HeroHistoryEventType
{
    ActionStarted,
    ActionCompleted,
    ExperienceGained,
    LevelUp,
    HeroCreated,
    PrimaryProfessionChanged,
    SecondaryProfessionChanged,
    AdventureCompleted,
    AdventureFailed
}

public static class HeroHistorySourceCategories
{
    public const string HeroAction = "hero-action";
    public const string HeroProgression = "hero-progression";
    public const string HeroManagement = "hero-management";
    public const string QuavazoGameDriver = "quavazo-game-driver";
    public const string QuavazoAdventure = "quavazo-adventure";
}
