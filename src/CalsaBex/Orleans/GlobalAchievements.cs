/*
 * Two constant groups: notification source tags for global achievements, and the three status
 * strings of Steam sync.
 */
namespace CalsaBex.Orleans;

public static class GlobalAchievementNotificationSources
{
    public const string Milestone = "global-milestone";
    public const string FirstExperience = "global-first-experience";
}

public static class GlobalAchievementSteamSyncStatuses
{
    public const string Pending = "pending";
    public const string Succeeded = "succeeded";
    public const string Failed = "failed";
}
