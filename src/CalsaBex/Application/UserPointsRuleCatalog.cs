using CalsaBex.Orleans;

namespace CalsaBex.Application;

/// <summary>
/// The points rules of version v1 (UserPointsRules.CurrentVersion): which source categories and
/// kinds earn user points, and how many a grant is worth. A kind the category does not know earns
/// nothing.
/// </summary>
public static class UserPointsRuleCatalog
{
    private static readonly IReadOnlyDictionary<string, long> PointsByCategory =
        new Dictionary<string, long>(StringComparer.OrdinalIgnoreCase)
        {
            [UserPointsSourceCategories.DailyActivity] = 1,
            [UserPointsSourceCategories.DailyCompletion] = 5,
            [UserPointsSourceCategories.GlobalAchievement] = 20
        };

    public static UserPointsRule? Resolve(string? sourceCategory, string? sourceKind)
    {
        var category = sourceCategory?.Trim();
        var kind = sourceKind?.Trim();
        if (string.IsNullOrEmpty(category) ||
            string.IsNullOrEmpty(kind) ||
            !PointsByCategory.TryGetValue(category, out var points))
        {
            return null;
        }

        var canonicalKind = category.ToLowerInvariant() switch
        {
            UserPointsSourceCategories.DailyActivity => AchievementEventActions.IsSupported(kind)
                ? AchievementEventActions.Normalize(kind)
                : null,
            UserPointsSourceCategories.DailyCompletion => DailyAchievementCatalog.TryGet(kind, out var definition)
                ? definition.CanonicalKey
                : null,
            UserPointsSourceCategories.GlobalAchievement => GlobalAchievementKinds.Normalize(kind),
            _ => null
        };

        return canonicalKind is null
            ? null
            : new UserPointsRule(category.ToLowerInvariant(), canonicalKind, points);
    }

    /// <summary>
    /// A grant is configured when a rule of the current version covers its category and kind and
    /// its amount is the rule's points.
    /// </summary>
    public static bool IsConfiguredGrant(UserPointsGrantRequest grant)
    {
        if (grant is null ||
            !string.Equals(grant.RulesVersion?.Trim(), UserPointsRules.CurrentVersion, StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }

        var rule = Resolve(grant.SourceCategory, grant.SourceKind);
        return rule is not null && rule.Points == grant.Amount;
    }
}
