/*
 * Validates and normalizes the identifiers and free text used by resource locks. Lock IDs are
 * lowercased for ASCII letters only, split on '/' into at most four segments, and each segment is
 * checked for length and a narrow lowercase character set. Owner IDs are trimmed and checked
 * against a wider set that keeps case. Requisition reasons are trimmed and must fit a length
 * range, while labels and session IDs are trimmed and cut to length instead of rejected. The Try
 * methods return false with an error text and leave the normalized output empty.
 */
using System.Buffers;

namespace CalsaBex.Orleans;

public static class ResourceLockIdentity
{
    public const int MaxLockIdLength = 200;
    public const int MaxSegments = 4;
    public const int MaxSegmentLength = 64;
    public const int MaxOwnerIdLength = 128;
    public const int MaxLabelLength = 200;
    public const int MaxSessionIdLength = 128;
    public const int MaxRequisitionReasonLength = 200;

    /// <summary>
    /// Example: "Team/Repo-1" becomes "team/repo-1" with two valid segments, while "a//b", "/a", "a
    /// b" or "a/b/c/d/e" fail. Input is not trimmed, so a leading space is rejected as a bad
    /// character rather than removed.
    /// </summary>
    public static bool TryNormalizeLockId(string? input, out string normalizedLockId, out string error)
    {
        normalizedLockId = string.Empty;

        if (string.IsNullOrEmpty(input))
        {
            error = "The lock ID is empty.";
            return false;
        }

        // Checked on the raw input, which is safe because lowercasing keeps the length unchanged.
        if (input.Length > MaxLockIdLength)
        {
            error = $"The lock ID is longer than {MaxLockIdLength} characters.";
            return false;
        }

        // Only 'A'-'Z' shift by 32 to 'a'-'z'; any non-ASCII letter stays as is and is then
        // rejected by the character checks below.
        var normalized = string.Create(input.Length, input, static (span, source) =>
        {
            for (var index = 0; index < source.Length; index++)
            {
                var character = source[index];
                span[index] = character is >= 'A' and <= 'Z'
                    ? (char)(character + 32)
                    : character;
            }
        });

        // Split keeps empty entries, so a leading, trailing or doubled '/' yields an empty segment
        // that the loop rejects.
        var segments = normalized.Split('/');
        if (segments.Length > MaxSegments)
        {
            error = $"The lock ID has more than {MaxSegments} segments.";
            return false;
        }

        foreach (var segment in segments)
        {
            if (segment.Length == 0)
            {
                error = "The lock ID has an empty segment.";
                return false;
            }

            if (segment.Length > MaxSegmentLength)
            {
                error = $"A lock ID segment is longer than {MaxSegmentLength} characters.";
                return false;
            }

            // A segment may not start with '-', '.' or '_', so segments such as "." or "-x" fail
            // even though those characters are allowed later.
            if (!IsLowerAsciiLetterOrDigit(segment[0]))
            {
                error = $"The lock ID segment '{segment}' must start with a letter or digit.";
                return false;
            }

            foreach (var character in segment)
            {
                if (!IsLowerAsciiLetterOrDigit(character)
                    && character is not ('-' or '.' or '_'))
                {
                    error = $"The lock ID segment '{segment}' contains a character outside a-z, 0-9, '.', '_' and '-'.";
                    return false;
                }
            }
        }

        normalizedLockId = normalized;
        error = null!;
        return true;
    }

    /// <summary>
    /// Unlike lock IDs, case is kept and surrounding whitespace is trimmed, so " Alice@host "
    /// normalizes to "Alice@host".
    /// </summary>
    public static bool TryNormalizeOwnerId(string? input, out string normalizedOwnerId, out string error)
    {
        normalizedOwnerId = string.Empty;
        var normalized = input?.Trim();

        if (string.IsNullOrEmpty(normalized))
        {
            error = "The owner ID is empty.";
            return false;
        }

        if (normalized.Length > MaxOwnerIdLength)
        {
            error = $"The owner ID is longer than {MaxOwnerIdLength} characters.";
            return false;
        }

        foreach (var character in normalized)
        {
            if (!IsAsciiLetterOrDigit(character)
                && character is not ('.' or '_' or '@' or ':' or '-'))
            {
                error = "The owner ID contains a character outside letters, digits, '.', '_', ':', '@' and '-'.";
                return false;
            }
        }

        normalizedOwnerId = normalized;
        error = null!;
        return true;
    }

    /// <summary>
    /// True only when the input is already in normalized form: "alice" passes, but " alice"
    /// normalizes to "alice", which differs, so it fails; null fails.
    /// </summary>
    public static bool IsValidOwnerId(string? ownerId)
    {
        return TryNormalizeOwnerId(ownerId, out var normalizedOwnerId, out _)
            && string.Equals(normalizedOwnerId, ownerId, StringComparison.Ordinal);
    }

    /// <summary>
    /// The trimmed text is returned even on failure; empty, whitespace-only or text over 200
    /// characters gives false, with no truncation.
    /// </summary>
    public static bool TryNormalizeRequisitionReason(string? input, out string normalizedReason)
    {
        normalizedReason = input?.Trim() ?? string.Empty;
        return normalizedReason.Length is > 0 and <= MaxRequisitionReasonLength;
    }

    public static string? NormalizeLabel(string? input) => NormalizeOptionalText(input, MaxLabelLength);

    public static string? NormalizeSessionId(string? input) => NormalizeOptionalText(input, MaxSessionIdLength);

    /// <summary>
    /// Whitespace-only or null input becomes null; longer text is cut, so a 250-character label
    /// keeps its first 200 characters.
    /// </summary>
    private static string? NormalizeOptionalText(string? input, int maxLength)
    {
        var normalized = input?.Trim();
        if (string.IsNullOrEmpty(normalized))
        {
            return null;
        }

        return normalized.Length <= maxLength
            ? normalized
            : normalized[..maxLength];
    }

    private static bool IsLowerAsciiLetterOrDigit(char character)
        => character is (>= 'a' and <= 'z') or (>= '0' and <= '9');

    private static bool IsAsciiLetterOrDigit(char character)
        => character is (>= 'A' and <= 'Z') or (>= 'a' and <= 'z') or (>= '0' and <= '9');
}
