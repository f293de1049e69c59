/*
 * Checks resource-lock options in two passes and returns every failure together. The first pass
 * requires each integer setting to be positive and adds one message per bad key. The second pass
 * checks how the fields relate to each other, and it runs only when the first pass found nothing.
 */
using Microsoft.Extensions.Options;

namespace CalsaBex.Orleans.Grains.ResourceLock;

/// <summary>
/// Enforces the fail-fast contract for resource-lock settings. Every field must be positive
/// because a zero or negative interval, long-poll cap, claim window, or retention bound would
/// create an impossible wait loop or bypass an intentional bound. The configured feedback timeout
/// must lie inside the configured min/max range, and the range itself must be ordered so the
/// runtime can clamp against a real interval. A waiter must outlive one long poll plus one poll
/// interval, and the heartbeat interval must not exceed half of the feedback timeout.
/// </summary>
public sealed class ResourceLockOptionsValidator
    : IValidateOptions<ResourceLockOptions>
{
    /// <summary>
    /// Prepended to each key in failure messages, for example "ResourceLocks:QueueLimit must be
    /// greater than 0."
    /// </summary>
    private const string Prefix = "ResourceLocks:";

    public ValidateOptionsResult Validate(
        string? name,
        ResourceLockOptions options)
    {
        // A null options object fails at once with a single message, and no field checks run.
        if (options is null)
        {
            return ValidateOptionsResult.Fail(
                "Resource lock options are required.");
        }

        // Failures are collected rather than returned at the first one, so a single validation
        // reports every bad setting.
        var failures = new List<string>();
        ValidatePositive(options.FeedbackTimeoutSeconds,
            nameof(options.FeedbackTimeoutSeconds), failures);
        ValidatePositive(options.MinFeedbackTimeoutSeconds,
            nameof(options.MinFeedbackTimeoutSeconds), failures);
        ValidatePositive(options.MaxFeedbackTimeoutSeconds,
            nameof(options.MaxFeedbackTimeoutSeconds), failures);
        ValidatePositive(options.MaxHoldSeconds,
            nameof(options.MaxHoldSeconds), failures);
        ValidatePositive(options.ClaimWindowSeconds,
            nameof(options.ClaimWindowSeconds), failures);
        ValidatePositive(options.WaiterTtlSeconds,
            nameof(options.WaiterTtlSeconds), failures);
        ValidatePositive(options.QueueLimit,
            nameof(options.QueueLimit), failures);
        ValidatePositive(options.RestartGraceSeconds,
            nameof(options.RestartGraceSeconds), failures);
        ValidatePositive(options.OutcomeRetentionSeconds,
            nameof(options.OutcomeRetentionSeconds), failures);
        ValidatePositive(options.OutcomeRetentionCount,
            nameof(options.OutcomeRetentionCount), failures);
        ValidatePositive(options.SuggestedPollIntervalSeconds,
            nameof(options.SuggestedPollIntervalSeconds), failures);
        ValidatePositive(options.SuggestedHeartbeatIntervalSeconds,
            nameof(options.SuggestedHeartbeatIntervalSeconds), failures);
        ValidatePositive(options.LongPollCapSeconds,
            nameof(options.LongPollCapSeconds), failures);

        // Cross-field rules are skipped while any field is zero or negative, so only the
        // positive-value messages come back in that case.
        if (failures.Count == 0)
        {
            // When min exceeds max, the else-if skips the timeout-in-range check, so an inverted
            // range yields only this message. For example, min 60 and max 30 report only the
            // ordering failure.
            if (options.MinFeedbackTimeoutSeconds
                > options.MaxFeedbackTimeoutSeconds)
            {
                failures.Add(
                    $"{Prefix}{nameof(options.MinFeedbackTimeoutSeconds)} "
                    + $"must not exceed "
                    + $"{Prefix}{nameof(options.MaxFeedbackTimeoutSeconds)}.");
            }
            else if (
                options.FeedbackTimeoutSeconds
                    < options.MinFeedbackTimeoutSeconds
                || options.FeedbackTimeoutSeconds
                    > options.MaxFeedbackTimeoutSeconds)
            {
                failures.Add(
                    $"{Prefix}{nameof(options.FeedbackTimeoutSeconds)} "
                    + $"must lie between "
                    + $"{Prefix}{nameof(options.MinFeedbackTimeoutSeconds)} "
                    + "and "
                    + $"{Prefix}{nameof(options.MaxFeedbackTimeoutSeconds)}.");
            }

            // The long cast keeps the sum from overflowing int. Equality fails: with a long-poll
            // cap of 30 and a poll interval of 5, a TTL of 35 is rejected and 36 passes.
            if (options.WaiterTtlSeconds
                <= (long)options.LongPollCapSeconds
                    + options.SuggestedPollIntervalSeconds)
            {
                failures.Add(
                    $"{Prefix}{nameof(options.WaiterTtlSeconds)} "
                    + $"must exceed "
                    + $"{Prefix}{nameof(options.LongPollCapSeconds)} plus "
                    + $"{Prefix}{nameof(options.SuggestedPollIntervalSeconds)}.");
            }

            // Multiplying by 2L keeps the product in long. With a feedback timeout of 30, a
            // heartbeat of 15 passes and 16 fails.
            if (options.SuggestedHeartbeatIntervalSeconds * 2L
                > options.FeedbackTimeoutSeconds)
            {
                failures.Add(
                    $"{Prefix}{nameof(options.SuggestedHeartbeatIntervalSeconds)} "
                    + $"must not exceed half of "
                    + $"{Prefix}{nameof(options.FeedbackTimeoutSeconds)}.");
            }
        }

        // The failure result carries every collected message, not just the first.
        return failures.Count == 0
            ? ValidateOptionsResult.Success
            : ValidateOptionsResult.Fail(failures);
    }

    /// <summary>
    /// Adds a prefixed message for zero or negative values and leaves the list unchanged otherwise.
    /// </summary>
    private static void ValidatePositive(
        int value,
        string key,
        ICollection<string> failures)
    {
        if (value <= 0)
        {
            failures.Add($"{Prefix}{key} must be greater than 0.");
        }
    }
}
