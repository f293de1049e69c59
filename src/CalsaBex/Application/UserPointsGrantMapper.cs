/*
 * Turns achievement events into point grant requests for the batcher. Each public method
 * normalizes its action or type and resolves a catalog rule under a fixed category. It returns
 * null when no rule matches or its dedupe input is blank. Otherwise BuildGrant copies the rule's
 * points and source fields and adds an idempotency key built from the event's parts plus the
 * normalized user id, so repeating an event for a user repeats the key.
 */
using CalsaBex.Orleans;

namespace CalsaBex.Application;

public static class UserPointsGrantMapper
{
    public static UserPointsGrantRequest? MapDailyActivity(
        string? userId,
        string cycleKey,
        string sourceAction,
        string sourceDedupeKey,
        DateTime occurredAtUtc)
    {
        var normalizedAction = AchievementEventActions.Normalize(sourceAction);
        var rule = UserPointsRuleCatalog.Resolve(
            "daily-activity",
            normalizedAction);
        if (rule is null || string.IsNullOrWhiteSpace(sourceDedupeKey))
        {
            return null;
        }

        // With cycle "c7", normalized action "open", dedupe key " d1 " and a blank user id, the
        // key is "daily-activity:c7:open:d1:__global_single_user__".
        return BuildGrant(
            userId,
            rule,
            $"daily-activity:{cycleKey}:{normalizedAction}:{sourceDedupeKey.Trim()}:{NormalizeUserId(userId)}",
            occurredAtUtc);
    }

    public static UserPointsGrantRequest? MapDailyCompletion(
        string? userId,
        string cycleKey,
        string achievementType,
        int threshold,
        string rewardIdentity,
        DateTime occurredAtUtc)
    {
        // A null type yields a null rule and so a null result, not an exception.
        var normalizedAchievementType = achievementType?.Trim();
        var rule = normalizedAchievementType is null
            ? null
            : UserPointsRuleCatalog.Resolve(
                "daily-completion",
                normalizedAchievementType);
        if (rule is null || string.IsNullOrWhiteSpace(rewardIdentity))
        {
            return null;
        }

        return BuildGrant(
            userId,
            rule,
            $"daily-completion:{cycleKey}:{normalizedAchievementType}:{threshold}:{rewardIdentity.Trim()}:{NormalizeUserId(userId)}",
            occurredAtUtc);
    }

    public static UserPointsGrantRequest? MapGlobalMilestone(
        string? userId,
        string achievementType,
        int milestone,
        string sourceDedupeKey,
        DateTime occurredAtUtc)
    {
        var normalizedAchievementType = GlobalAchievementKinds.Normalize(achievementType);
        var rule = normalizedAchievementType is null
            ? null
            : UserPointsRuleCatalog.Resolve(
                "global-achievement",
                normalizedAchievementType);
        if (rule is null || string.IsNullOrWhiteSpace(sourceDedupeKey))
        {
            return null;
        }

        return BuildGrant(
            userId,
            rule,
            $"global-achievement:{normalizedAchievementType}:{milestone}:{sourceDedupeKey.Trim()}:{NormalizeUserId(userId)}",
            occurredAtUtc);
    }

    public static UserPointsGrantRequest? MapRecognition(
        string? userId,
        string recognitionKind,
        string sourceDedupeKey,
        DateTime occurredAtUtc)
    {
        // Recognitions reuse the global-achievement path with the milestone fixed at 1, so their
        // rules and keys share that category.
        return MapGlobalMilestone(userId, recognitionKind, 1, sourceDedupeKey, occurredAtUtc);
    }

    private static UserPointsGrantRequest? BuildGrant(
        string? userId,
        UserPointsRule rule,
        string idempotencyKey,
        DateTime occurredAtUtc)
    {
        return new UserPointsGrantRequest
        {
            UserId = NormalizeUserId(userId),
            IdempotencyKey = idempotencyKey,
            Amount = rule.Points,
            SourceCategory = rule.SourceCategory,
            SourceKind = rule.SourceKind,
            RulesVersion = "v1",
            OccurredAtUtc = NormalizeUtc(occurredAtUtc == default ? DateTime.UtcNow : occurredAtUtc)
        };
    }

    /// <summary>
    /// This is the same placeholder the batcher groups by, so grants for blank users land in one
    /// bucket there.
    /// </summary>
    private static string NormalizeUserId(string? userId)
        => string.IsNullOrWhiteSpace(userId)
            ? "__global_single_user__"
            : userId.Trim();

    /// <summary>
    /// Unspecified times are taken as already UTC and only relabeled, not shifted.
    /// </summary>
    private static DateTime NormalizeUtc(DateTime value)
        => value.Kind switch
        {
            DateTimeKind.Utc => value,
            DateTimeKind.Local => value.ToUniversalTime(),
            _ => DateTime.SpecifyKind(value, DateTimeKind.Utc)
        };
}
