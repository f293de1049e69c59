/*
 * Settings for resource locks, bound from the "ResourceLocks" configuration section. Each value is
 * stored as whole seconds or a count, and the TimeSpan properties convert the seconds on every
 * read, so a change to a seconds value shows at once. ClampFeedbackTimeout maps a caller's
 * requested timeout onto the configured default and bounds.
 */
namespace CalsaBex.Orleans;

public sealed class ResourceLockOptions
{
    public const string SectionName = "ResourceLocks";

    public int FeedbackTimeoutSeconds { get; set; } = 600;

    public int MinFeedbackTimeoutSeconds { get; set; } = 30;

    public int MaxFeedbackTimeoutSeconds { get; set; } = 600;

    /// <summary>
    /// 24 * 60 * 60 = 86,400 seconds, one day.
    /// </summary>
    public int MaxHoldSeconds { get; set; } = 24 * 60 * 60;

    public int ClaimWindowSeconds { get; set; } = 30;

    public int WaiterTtlSeconds { get; set; } = 60;

    public int QueueLimit { get; set; } = 32;

    public int RestartGraceSeconds { get; set; } = 60;

    public int OutcomeRetentionSeconds { get; set; } = 600;

    public int OutcomeRetentionCount { get; set; } = 32;

    public int SuggestedPollIntervalSeconds { get; set; } = 5;

    public int SuggestedHeartbeatIntervalSeconds { get; set; } = 120;

    public int LongPollCapSeconds { get; set; } = 25;

    public TimeSpan FeedbackTimeout => TimeSpan.FromSeconds(FeedbackTimeoutSeconds);

    public TimeSpan MinFeedbackTimeout => TimeSpan.FromSeconds(MinFeedbackTimeoutSeconds);

    public TimeSpan MaxFeedbackTimeout => TimeSpan.FromSeconds(MaxFeedbackTimeoutSeconds);

    public TimeSpan MaxHold => TimeSpan.FromSeconds(MaxHoldSeconds);

    public TimeSpan ClaimWindow => TimeSpan.FromSeconds(ClaimWindowSeconds);

    public TimeSpan WaiterTtl => TimeSpan.FromSeconds(WaiterTtlSeconds);

    public TimeSpan RestartGrace => TimeSpan.FromSeconds(RestartGraceSeconds);

    public TimeSpan OutcomeRetention => TimeSpan.FromSeconds(OutcomeRetentionSeconds);

    public TimeSpan SuggestedPollInterval => TimeSpan.FromSeconds(SuggestedPollIntervalSeconds);

    public TimeSpan SuggestedHeartbeatInterval => TimeSpan.FromSeconds(SuggestedHeartbeatIntervalSeconds);

    public TimeSpan LongPollCap => TimeSpan.FromSeconds(LongPollCapSeconds);

    /// <summary>
    /// Null, zero or negative requests fall back to FeedbackTimeout; others are bounded, so with
    /// defaults 10 gives 30 s, 900 gives 600 s and 120 stays 120 s. Math.Clamp throws if
    /// MinFeedbackTimeoutSeconds exceeds MaxFeedbackTimeoutSeconds, so configuration must keep min
    /// no greater than max.
    /// </summary>
    public TimeSpan ClampFeedbackTimeout(int? requestedSeconds)
    {
        if (requestedSeconds is null or <= 0)
        {
            return FeedbackTimeout;
        }

        var clamped = Math.Clamp(
            requestedSeconds.Value,
            MinFeedbackTimeoutSeconds,
            MaxFeedbackTimeoutSeconds);

        return TimeSpan.FromSeconds(clamped);
    }
}
