/*
 * Keeps dispatch retry state for a PendingMessage in its string Metadata. GetAttempts and
 * GetNextAttemptAtUtc read the state back with tolerant parsing. WithRetryState writes it into a
 * copied message. GetBackoff spaces attempts with capped exponential delays. IsRetryable treats
 * only SQLite busy or locked errors as worth another try.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using Microsoft.Data.Sqlite;

namespace CalsaBex.Orleans.Models;

public static class PendingDispatchRetryPolicy
{
    public const string AttemptsKey = "dispatch.attempts";
    public const string NextAttemptAtUtcKey = "dispatch.nextAttemptAtUtc";
    public const int MaxAttempts = 5;
    private const int SqliteBusy = 5;
    private const int SqliteLocked = 6;

    public static readonly TimeSpan BaseBackoff = TimeSpan.FromSeconds(2);

    public static readonly TimeSpan MaxBackoff = TimeSpan.FromSeconds(30);

    public static int GetAttempts(PendingMessage message)
    {
        // A missing, unparseable, zero or negative count reads as 0.
        return message.Metadata is not null
            && message.Metadata.TryGetValue(AttemptsKey, out var raw)
            && int.TryParse(raw, out var attempts)
            && attempts > 0
            ? attempts
            : 0;
    }

    public static DateTime? GetNextAttemptAtUtc(PendingMessage message)
    {
        if (message.Metadata is null
            || !message.Metadata.TryGetValue(NextAttemptAtUtcKey, out var raw)
            || !DateTime.TryParse(raw, null, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out var result))
        {
            return null;
        }

        return result;
    }

    public static TimeSpan GetBackoff(int attempt)
    {
        if (attempt <= 0)
        {
            return TimeSpan.Zero;
        }

        // Attempt 1 waits 2s, 2 waits 4s, 3 waits 8s and 4 waits 16s; 5 would be 32s, so it is
        // capped at 30s. Capping the exponent at 16 keeps the shift from overflowing the tick
        // count when the attempt number is very large.
        var exponent = Math.Min(attempt - 1, 16);
        var backoff = TimeSpan.FromTicks(BaseBackoff.Ticks * (1L << exponent));
        return backoff > MaxBackoff ? MaxBackoff : backoff;
    }

    public static bool IsRetryable(Exception exception)
    {
        // Walks the InnerException chain so that a wrapped SQLite busy or locked error still
        // counts as retryable.
        for (Exception? current = exception; current is not null; current = current.InnerException)
        {
            if (current is SqliteException { SqliteErrorCode: SqliteBusy or SqliteLocked })
            {
                return true;
            }
        }

        return false;
    }

    public static PendingMessage WithRetryState(PendingMessage message, int attempts, DateTime? nextAttemptAtUtc)
    {
        // The copy leaves the original message's dictionary untouched and always uses ordinal
        // keys, whatever comparer the source had.
        var metadata = CopyMetadata(message.Metadata);
        metadata[AttemptsKey] = attempts.ToString(CultureInfo.InvariantCulture);
        if (nextAttemptAtUtc is { } nextAttempt)
        {
            metadata[NextAttemptAtUtcKey] = nextAttempt.ToString("O", CultureInfo.InvariantCulture);
        }
        else
        {
            // A null time removes the key, so no stale delay survives.
            metadata.Remove(NextAttemptAtUtcKey);
        }

        return message with { Metadata = metadata };
    }

    private static Dictionary<string, string> CopyMetadata(Dictionary<string, string>? metadata)
    {
        return metadata is null
            ? new Dictionary<string, string>(StringComparer.Ordinal)
            : new Dictionary<string, string>(metadata, StringComparer.Ordinal);
    }
}
