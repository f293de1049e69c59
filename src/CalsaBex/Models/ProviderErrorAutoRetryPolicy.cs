/*
 * Validates a provider-error retry policy and builds a normalized copy. TryNormalize either
 * returns true with a copy or returns false with the caller's fallback. ContentEquals compares two
 * policies by value, including interval order.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CalsaBex.Models;

public sealed record ProviderErrorAutoRetryPolicy
{
    public int MaxRetries { get; init; }

    public IReadOnlyList<int> Intervals { get; init; } = [];

    public int TailDelaySeconds { get; init; }

    /// <summary>
    /// Intervals are compared element by element, so the same values in a different order are not
    /// equal.
    /// </summary>
    public bool ContentEquals(ProviderErrorAutoRetryPolicy? other)
    {
        return other is not null &&
               MaxRetries == other.MaxRetries &&
               TailDelaySeconds == other.TailDelaySeconds &&
               Intervals.SequenceEqual(other.Intervals);
    }

    public static bool TryNormalize(
        ProviderErrorAutoRetryPolicy? value,
        ProviderErrorAutoRetryPolicy fallback,
        out ProviderErrorAutoRetryPolicy normalized)
    {
        // A null policy, a negative retry count, a missing list, or fewer than one or more than
        // three intervals all yield the fallback.
        if (value is null ||
            value.MaxRetries < 0 ||
            value.Intervals is null ||
            value.Intervals.Count is < 1 or > 3)
        {
            normalized = fallback;
            return false;
        }

        List<int> intervals = new(value.Intervals.Count);
        foreach (int interval in value.Intervals)
        {
            // A single zero or negative interval rejects the whole policy.
            if (interval <= 0)
            {
                normalized = fallback;
                return false;
            }

            intervals.Add(interval);
        }

        // Retries beyond the listed intervals need a positive tail delay: MaxRetries 5 with three
        // intervals and tail 0 is rejected.
        if (value.MaxRetries > intervals.Count && value.TailDelaySeconds <= 0)
        {
            normalized = fallback;
            return false;
        }

        normalized = new ProviderErrorAutoRetryPolicy
        {
            MaxRetries = value.MaxRetries,
            Intervals = intervals,
            TailDelaySeconds = value.TailDelaySeconds > 0 ? value.TailDelaySeconds : fallback.TailDelaySeconds
        };

        return true;
    }
}
