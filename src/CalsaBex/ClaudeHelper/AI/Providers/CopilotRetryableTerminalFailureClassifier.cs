/*
 * Classifies a GitHub Copilot stream error message as retryable or not, using ordered text checks
 * on its lowercased form. The retryable classes are startup timeout, rate limiting, 5xx status
 * codes and connection-like failures. The non-retryable classes are permission, authentication and
 * other 4xx errors. The first matching check wins, so the earlier retryable checks take
 * precedence. Here a non-retryable result can also carry a reason.
 */
using System.Text.RegularExpressions;

namespace CalsaBex.ClaudeHelper.AI.Providers;

internal static partial class CopilotRetryableTerminalFailureClassifier
{
    /// <summary>
    /// These substrings are checked after the status-code tests. Broad entries such as "connection"
    /// and "timeout" make most network wording retryable.
    /// </summary>
    private static readonly string[] RetryableConnectionFragments =
    [
        "connection",
        "disconnected",
        "timed out",
        "timeout",
        "econnreset",
        "econnrefused",
        "socket",
        "network",
        "temporarily unavailable"
    ];

    public static CopilotRetryableTerminalFailureClassification Classify(string errorMessage)
    {
        // Blank input becomes a fixed message that matches no check below, so it ends not
        // retryable with a null reason.
        var normalizedDiagnostic = string.IsNullOrWhiteSpace(errorMessage)
            ? "GitHub Copilot stream failed."
            : errorMessage.Trim();

        // Lowercasing once lets every later check use ordinal comparison against lowercase
        // literals.
        var normalizedMessage = normalizedDiagnostic.ToLowerInvariant();
        if (normalizedMessage.Contains("[startup_timeout]", StringComparison.Ordinal)
            || normalizedMessage.Contains("startup timed out", StringComparison.Ordinal)
            || normalizedMessage.Contains("startup timeout", StringComparison.Ordinal))
        {
            return CopilotRetryableTerminalFailureClassification.Retryable("startup timeout", normalizedDiagnostic);
        }

        // "429" is matched as a plain substring anywhere in the text, and this check runs before
        // the status-code regex.
        if (normalizedMessage.Contains("429", StringComparison.Ordinal)
            || normalizedMessage.Contains("too many requests", StringComparison.Ordinal)
            || normalizedMessage.Contains("rate limit", StringComparison.Ordinal))
        {
            return CopilotRetryableTerminalFailureClassification.Retryable("rate limited (429)", normalizedDiagnostic);
        }

        // Only the first 4xx or 5xx number bounded by word edges is taken. "404 after 503" gives
        // 404, which reaches "client error (404)" unless an earlier text check matches.
        var statusCode = TryGetHttpStatusCode(normalizedMessage);
        if (statusCode is >= 500 and <= 599)
        {
            return CopilotRetryableTerminalFailureClassification.Retryable($"server error ({statusCode})", normalizedDiagnostic);
        }

        // This runs before the permission and auth checks, so "connection forbidden" is retried as
        // a transient connection failure.
        if (RetryableConnectionFragments.Any(value => normalizedMessage.Contains(value, StringComparison.Ordinal)))
        {
            return CopilotRetryableTerminalFailureClassification.Retryable("transient connection failure", normalizedDiagnostic);
        }

        if (statusCode == 403
            || normalizedMessage.Contains("permission_denied", StringComparison.Ordinal)
            || normalizedMessage.Contains("permission denied", StringComparison.Ordinal)
            || normalizedMessage.Contains("forbidden", StringComparison.Ordinal)
            || normalizedMessage.Contains("access denied", StringComparison.Ordinal))
        {
            return CopilotRetryableTerminalFailureClassification.NotRetryable("permission denied", normalizedDiagnostic);
        }

        // "auth" is a bare substring, so any word containing it, such as "authorization", lands in
        // this branch.
        if (statusCode == 401
            || normalizedMessage.Contains("unauthorized", StringComparison.Ordinal)
            || normalizedMessage.Contains("authentication", StringComparison.Ordinal)
            || normalizedMessage.Contains("auth", StringComparison.Ordinal)
            || normalizedMessage.Contains("invalid token", StringComparison.Ordinal)
            || normalizedMessage.Contains("login", StringComparison.Ordinal))
        {
            return CopilotRetryableTerminalFailureClassification.NotRetryable("authentication failed", normalizedDiagnostic);
        }

        if (statusCode is >= 400 and <= 499)
        {
            return CopilotRetryableTerminalFailureClassification.NotRetryable($"client error ({statusCode})", normalizedDiagnostic);
        }

        return CopilotRetryableTerminalFailureClassification.NotRetryable(normalizedReason: null, normalizedDiagnostic);
    }

    private static int? TryGetHttpStatusCode(string normalizedMessage)
    {
        var match = HttpStatusCodeRegex().Match(normalizedMessage);
        return match.Success && int.TryParse(match.Value, out var parsed) ? parsed : null;
    }

    [GeneratedRegex(@"\b[45]\d{2}\b", RegexOptions.CultureInvariant)]
    private static partial Regex HttpStatusCodeRegex();
}

/// <summary>
/// Diagnostic is never null, since Classify substitutes a fixed message for blank input.
/// </summary>
internal readonly record struct CopilotRetryableTerminalFailureClassification(
    bool IsRetryable,
    string? NormalizedReason,
    string Diagnostic)
{
    public static CopilotRetryableTerminalFailureClassification Retryable(string normalizedReason, string diagnostic)
        => new(true, normalizedReason, diagnostic);

    public static CopilotRetryableTerminalFailureClassification NotRetryable(string? normalizedReason, string diagnostic)
        => new(false, normalizedReason, diagnostic);
}
