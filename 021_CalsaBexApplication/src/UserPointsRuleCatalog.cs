using CalsaBex.Orleans;

namespace CalsaBex.Application;

/// <summary>
/// One rule of the points table: the source a grant comes from and the points it is worth.
/// </summary>
public sealed record UserPointsRule(string SourceCategory, string SourceKind, long Points);

/// <summary>
/// The "v1" points table. Every supported daily action, daily goal and global achievement kind
/// earns one point per grant; a source outside these catalogs earns nothing.
/// </summary>
public static class UserPointsRuleCatalog
{
    private const long PointsPerGrant = 1;

    /// <summary>
    /// Returns the rule for a source, with the kind in its canonical spelling, or null when the
    /// category or kind is unknown.
    /// </summary>
    public static UserPointsRule? Resolve(string? sourceCategory, string? sourceKind)
    {
        var category = sourceCategory?.Trim().ToLowerInvariant();
        var kind = category switch
        {
            "daily-activity" => AchievementEventActions.IsSupported(sourceKind)
                ? AchievementEventActions.Normalize(sourceKind)
                : null,
            "daily-completion" => DailyAchievementKinds.Normalize(sourceKind),
            "global-achievement" => GlobalAchievementKinds.Normalize(sourceKind),
            _ => null
        };

        return kind is null ? null : new UserPointsRule(category!, kind, PointsPerGrant);
    }

    /// <summary>
    /// A grant is configured when the table holds a rule for its source.
    /// </summary>
    public static bool IsConfiguredGrant(UserPointsGrantRequest grant)
    {
        return Resolve(grant.SourceCategory, grant.SourceKind) is not null;
    }
}
