/*
 * Immutable definition of one daily achievement. It has required identity, grouping and ordering
 * keys, a goal type, a name key, a target, and threshold and reward-amount lists. Aliases,
 * category, hint key and the badge-only flag are optional and default to empty or false.
 */
namespace CalsaBex.Orleans;

public sealed class DailyAchievementDefinition
{
    public required string CanonicalKey { get; init; }
    public required string GroupKey { get; init; }
    public required int GroupOrder { get; init; }
    public required int SortOrder { get; init; }
    public required string GoalType { get; init; }
    public required string NameKey { get; init; }
    public required int Target { get; init; }
    public required IReadOnlyList<int> Thresholds { get; init; }
    public required IReadOnlyList<long> RewardAmounts { get; init; }
    /// <summary>
    /// Defaults to an empty array, so a definition with no aliases can still be enumerated without
    /// a null check.
    /// </summary>
    public IReadOnlyList<string> LegacyAliases { get; init; } = Array.Empty<string>();
    public string CategoryKey { get; init; } = string.Empty;
    public string SourceHintKey { get; init; } = string.Empty;
    public bool IsBadgeOnly { get; init; }
}
