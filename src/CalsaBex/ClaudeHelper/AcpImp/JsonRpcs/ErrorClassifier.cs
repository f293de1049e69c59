using CalsaBex.Models;

namespace CalsaBex.ClaudeHelper.AcpImp.JsonRpcs;

/// <summary>
/// Classify error messages into specific error types.
/// </summary>
public static class ErrorClassifier
{
    /// <summary>
    /// Classify error text into specific error types.
    /// </summary>
    /// <param name="rawText">Raw error text</param>
    /// <returns>Classified error type</returns>
    public static ErrorType ClassifyError(string rawText)
    {
        // Null, empty and whitespace-only text all classify as Unknown before any keyword check
        // runs.
        if (string.IsNullOrWhiteSpace(rawText))
        {
            return ErrorType.Unknown;
        }

        // Text is trimmed and lowercased once here. The helpers lowercase again, so they also work
        // when called directly with mixed-case text.
        var normalizedText = rawText.Trim().ToLowerInvariant();

        // Check rate limit first (most specific)
        if (IsRateLimitError(normalizedText))
        {
            // Rate limit is checked before service tier, so text matching both, such as "429
            // invalid tier", classifies as RateLimit.
            return ErrorType.RateLimit;
        }

        // Check Glm service tier error
        if (IsServiceTierError(normalizedText))
        {
            return ErrorType.ServiceTier;
        }

        return ErrorType.Unknown;
    }

    /// <summary>
    /// Check whether error text indicates a rate limit error.
    /// </summary>
    public static bool IsRateLimitError(string text)
    {
        if (string.IsNullOrWhiteSpace(text))
        {
            return false;
        }

        var lowerText = text.ToLowerInvariant();

        // Check for HTTP 429
        if (lowerText.Contains("429"))
        {
            // This is a plain substring test, so "429" inside a longer number or ID also counts as
            // a rate limit.
            return true;
        }

        // Check for rate limit keywords
        var rateLimitKeywords = new[]
        {
            "rate limit",
            "rate-limit",
            "ratelimit",
            "too many requests",
            "too many request",
            "rate exceeded",
            "throttle",
            "throttled"
        };

        // Keywords match as substrings, so each one also matches any longer word that contains it.
        return rateLimitKeywords.Any(keyword => lowerText.Contains(keyword));
    }

    /// <summary>
    /// Check whether error text indicates a Glm service tier error.
    /// </summary>
    public static bool IsServiceTierError(string text)
    {
        if (string.IsNullOrWhiteSpace(text))
        {
            return false;
        }

        var lowerText = text.ToLowerInvariant();

        // Check for service tier keywords
        var serviceTierKeywords = new[]
        {
            "service tier unknown",
            "unknown service tier",
            "tier unknown",
            "invalid tier",
            "service tier not found",
            "service tier not available"
        };

        return serviceTierKeywords.Any(keyword => lowerText.Contains(keyword));
    }

    /// <summary>
    /// Check if the error is an unknown error type (not recognized as rate limit or service tier).
    /// </summary>
    public static bool IsUnknownError(string text)
    {
        if (string.IsNullOrWhiteSpace(text))
        {
            // Blank text counts as unknown here, while both classifiers return false for it.
            return true;
        }

        return !IsRateLimitError(text) && !IsServiceTierError(text);
    }
}
