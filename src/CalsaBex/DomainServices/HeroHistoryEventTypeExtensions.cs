namespace CalsaBex.DomainServices;

/// <summary>
/// Wire names are the fixed lowercase strings stored with hero history events, so renaming an enum
/// member leaves stored rows readable; a value outside the enum throws rather than producing a name.
/// </summary>
public static class HeroHistoryEventTypeExtensions
{
    public static string ToWireName(this HeroHistoryEventType eventType)
    {
        return eventType switch
        {
            HeroHistoryEventType.ActionStarted => "action-started",
            HeroHistoryEventType.ActionCompleted => "action-completed",
            HeroHistoryEventType.ExperienceGained => "experience-gained",
            HeroHistoryEventType.LevelUp => "level-up",
            HeroHistoryEventType.HeroCreated => "hero-created",
            HeroHistoryEventType.PrimaryProfessionChanged => "primary-profession-changed",
            HeroHistoryEventType.SecondaryProfessionChanged => "secondary-profession-changed",
            _ => throw new ArgumentOutOfRangeException(nameof(eventType), eventType, "Unknown hero history event type.")
        };
    }

    /// <summary>
    /// Matches the wire names case-insensitively; an unknown name, such as the removed
    /// "random-event", gives false.
    /// </summary>
    public static bool TryParseWireName(string? wireName, out HeroHistoryEventType eventType)
    {
        foreach (var candidate in Enum.GetValues<HeroHistoryEventType>())
        {
            if (string.Equals(candidate.ToWireName(), wireName?.Trim(), StringComparison.OrdinalIgnoreCase))
            {
                eventType = candidate;
                return true;
            }
        }

        eventType = default;
        return false;
    }
}
