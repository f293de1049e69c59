/*
 * Holds the settings for a ping-pong health check (mode names, system message, prompt and expected
 * reply) and the helpers that judge a reply. A caller cleans a raw reply with NormalizeResponse
 * and tests the result with IsExpectedResponse. On a mismatch it passes both the raw and the
 * cleaned text to BuildFailureMessage. All members are static and keep no state.
 */
using System;
using System.Text.RegularExpressions;

namespace CalsaBex.Orleans;

public static partial class HealthCheckPingPongProbe
{
    public const string ConnectivityValidationMode = "connectivity";
    public const string ExistenceValidationMode = "existence";
    public const string PingPongValidationMode = "ping-pong";
    public const string ExpectedResponse = "pong";
    public const string SystemMessage = "You are a health check probe. Reply with exactly pong. Do not add quotes, markdown, punctuation, or any extra words.";
    public const string Prompt = "ping";

    public static string? NormalizeResponse(string? response)
    {
        // Null, empty and whitespace-only input all return null, so callers see one result for
        // every blank reply.
        var normalized = response?.Trim();
        if (string.IsNullOrWhiteSpace(normalized))
        {
            return null;
        }

        // The length check stops a lone "```", which both starts and ends with a fence, from being
        // sliced into an invalid range.
        if (normalized.StartsWith("```", StringComparison.Ordinal) &&
            normalized.EndsWith("```", StringComparison.Ordinal) &&
            normalized.Length >= 6)
        {
            normalized = normalized[3..^3].Trim();
            var newlineIndex = normalized.IndexOf('\n');
            if (newlineIndex >= 0)
            {
                var firstLine = normalized[..newlineIndex].Trim();
                var remainder = normalized[(newlineIndex + 1)..].Trim();
                // The first line is dropped only if it is a single token of letters, digits,
                // underscores or hyphens, so "```text\npong```" becomes "pong".
                if (CodeFenceLanguageRegex().IsMatch(firstLine))
                {
                    normalized = remainder;
                }
            }
        }

        // Any mix of surrounding quotes and backticks is stripped, so "'pong'" becomes "pong".
        normalized = normalized.Trim().Trim('"', '\'', '`').Trim();
        return string.IsNullOrWhiteSpace(normalized) ? null : normalized;
    }

    public static bool IsExpectedResponse(string? normalizedResponse)
    {
        // The match ignores case, so "PONG" passes, but trailing punctuation such as "pong."
        // fails.
        return string.Equals(normalizedResponse, ExpectedResponse, StringComparison.OrdinalIgnoreCase);
    }

    public static string BuildFailureMessage(string? actualResponse, string? normalizedResponse)
    {
        var actual = string.IsNullOrWhiteSpace(actualResponse) ? "(empty response)" : actualResponse.Trim();
        var normalized = string.IsNullOrWhiteSpace(normalizedResponse) ? null : normalizedResponse.Trim();
        // The cleaned text is shown only when it differs from the trimmed raw text, so raw
        // "`pong.`" reports normalized "pong.".
        if (!string.IsNullOrWhiteSpace(normalized) && !string.Equals(actual, normalized, StringComparison.Ordinal))
        {
            return $"Ping-pong validation failed. Expected '{ExpectedResponse}', got '{actual}' (normalized: '{normalized}').";
        }

        return $"Ping-pong validation failed. Expected '{ExpectedResponse}', got '{actual}'.";
    }

    [GeneratedRegex("^[A-Za-z0-9_-]+$", RegexOptions.CultureInvariant)]
    private static partial Regex CodeFenceLanguageRegex();
}
