/*
 * Maps each global achievement kind to a Steam achievement id once per instance and answers
 * lookups ignoring case; the sync service uses the whole map for batch runs and single lookups for
 * queued achievements.
 */
using CalsaBex.Orleans;

namespace CalsaBex.Application;

public sealed class SteamAchievementCatalog
{
    private readonly IReadOnlyDictionary<string, string> _steamAchievementIds = GlobalAchievementKinds.All
        .ToDictionary(
            achievementType => achievementType,
            achievementType => ToSteamAchievementId(achievementType),
            StringComparer.OrdinalIgnoreCase);

    public IReadOnlyDictionary<string, string> SteamAchievementIds => _steamAchievementIds;

    public bool TryGetSteamAchievementId(string localAchievementId, out string steamAchievementId)
    {
        // On a miss, the out value is null despite its non-nullable type.
        return _steamAchievementIds.TryGetValue(localAchievementId, out steamAchievementId!);
    }

    private static string ToSteamAchievementId(string achievementType)
    {
        // E.g. "first-run.done" becomes "TALLATIA_FIRST_RUN_DONE"; distinct kinds differing only
        // by '.', '-' or '_' would collide and make ToDictionary throw.
        return "TALLATIA_" + achievementType.Replace('.', '_').Replace('-', '_').ToUpperInvariant();
    }
}
