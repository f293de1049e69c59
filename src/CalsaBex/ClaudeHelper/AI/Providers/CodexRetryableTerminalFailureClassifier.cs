/*
 * Applies the same retry decision to terminal Codex CLI messages, counting both "turn.failed" and
 * "error" types as terminal. The diagnostic is the trimmed text from
 * CodexProvider.TryExtractTerminalMessage, or a fixed fallback when that gives nothing usable. A
 * 429/502/503/504 status match is tried first, then stream and gateway phrases. Retryable results
 * carry a reason in a fixed wording; the rest carry only the diagnostic.
 */
using System.Text.RegularExpressions;
using TallaTia.Libs.Core.Transport;
using TallaTia.Libs.Providers.Codex;

namespace CalsaBex.ClaudeHelper.AI.Providers;

internal static partial class CodexRetryableTerminalFailureClassifier
{
    /// <summary>
    /// Here 429 is retryable as well. A code must appear both in this set and in the regex
    /// alternation to count.
    /// </summary>
    private static readonly HashSet<int> RetryableStatusCodes =
    [
        429,
        502,
        503,
        504
    ];

    public static CodexRetryableTerminalFailureClassification Classify(CliMessage message)
    {
        if (!IsTerminalFailure(message))
        {
            return CodexRetryableTerminalFailureClassification.NotRetryable(diagnostic: null);
        }

        // The fallback "terminal Codex failure" holds no code and no transient phrase, so an empty
        // or unreadable payload is never retried.
        var diagnostic = CodexProvider.TryExtractTerminalMessage(message.Content, out var terminalMessage)
                         && !string.IsNullOrWhiteSpace(terminalMessage)
            ? terminalMessage.Trim()
            : "terminal Codex failure";

        if (TryResolveRetryableStatus(diagnostic, out var statusCode, out var normalizedReason))
        {
            return new CodexRetryableTerminalFailureClassification(true, normalizedReason, diagnostic, statusCode);
        }

        if (ContainsEquivalentTransientDiagnostic(diagnostic))
        {
            return new CodexRetryableTerminalFailureClassification(
                true,
                NormalizeEquivalentReason(diagnostic),
                diagnostic,
                StatusCode: null);
        }

        return CodexRetryableTerminalFailureClassification.NotRetryable(diagnostic);
    }

    private static bool IsTerminalFailure(CliMessage message)
        => string.Equals(message.Type, "turn.failed", StringComparison.OrdinalIgnoreCase)
           || string.Equals(message.Type, "error", StringComparison.OrdinalIgnoreCase);

    private static bool TryResolveRetryableStatus(string diagnostic, out int? statusCode, out string? normalizedReason)
    {
        statusCode = null;
        normalizedReason = null;

        var match = RetryableStatusRegex().Match(diagnostic);
        if (!match.Success || !int.TryParse(match.Groups["code"].Value, out var parsedStatusCode))
        {
            return false;
        }

        if (!RetryableStatusCodes.Contains(parsedStatusCode))
        {
            return false;
        }

        statusCode = parsedStatusCode;
        // With no reason captured, "status 429: slow down" yields "unexpected status 429 Too Many
        // Requests" and StatusCode 429.
        var rawReason = match.Groups["reason"].Success
            ? match.Groups["reason"].Value.Trim()
            : parsedStatusCode switch
            {
                429 => "Too Many Requests",
                502 => "Bad Gateway",
                503 => "Service Unavailable",
                504 => "Gateway Timeout",
                _ => "Transient upstream failure"
            };

        normalizedReason = $"unexpected status {parsedStatusCode} {rawReason}";
        return true;
    }

    /// <summary>
    /// This is checked only when no status match was found. The list has no connection-reset or
    /// bare "timed out" phrase, so those alone are not retryable for Codex.
    /// </summary>
    private static bool ContainsEquivalentTransientDiagnostic(string diagnostic)
        => diagnostic.Contains("idle timeout waiting for SSE", StringComparison.OrdinalIgnoreCase)
           || diagnostic.Contains("stream disconnected before completion", StringComparison.OrdinalIgnoreCase)
           || diagnostic.Contains("temporarily unavailable", StringComparison.OrdinalIgnoreCase)
           || diagnostic.Contains("gateway timeout", StringComparison.OrdinalIgnoreCase)
           || diagnostic.Contains("bad gateway", StringComparison.OrdinalIgnoreCase)
           || diagnostic.Contains("service unavailable", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// The SSE check comes before the broader stream phrase because the full message contains both.
    /// "stream disconnected before completion: idle timeout waiting for SSE" therefore keeps the
    /// longer reason. "temporarily unavailable" outranks the gateway phrases, so "bad gateway,
    /// temporarily unavailable" yields "temporarily unavailable".
    /// </summary>
    private static string NormalizeEquivalentReason(string diagnostic)
    {
        if (diagnostic.Contains("idle timeout waiting for SSE", StringComparison.OrdinalIgnoreCase))
        {
            return "stream disconnected before completion: idle timeout waiting for SSE";
        }

        if (diagnostic.Contains("stream disconnected before completion", StringComparison.OrdinalIgnoreCase))
        {
            return "stream disconnected before completion";
        }

        if (diagnostic.Contains("temporarily unavailable", StringComparison.OrdinalIgnoreCase))
        {
            return "temporarily unavailable";
        }

        if (diagnostic.Contains("gateway timeout", StringComparison.OrdinalIgnoreCase))
        {
            return "unexpected status 504 Gateway Timeout";
        }

        if (diagnostic.Contains("bad gateway", StringComparison.OrdinalIgnoreCase))
        {
            return "unexpected status 502 Bad Gateway";
        }

        if (diagnostic.Contains("service unavailable", StringComparison.OrdinalIgnoreCase))
        {
            return "unexpected status 503 Service Unavailable";
        }

        return diagnostic;
    }

    /// <summary>
    /// Matching ignores case. A code must be followed by whitespace or a colon, and the reason name
    /// is optional.
    /// </summary>
    [GeneratedRegex(@"(?<code>429|502|503|504)(?:\s+|:)(?<reason>Too Many Requests|Bad Gateway|Service Unavailable|Gateway Timeout)?", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
    private static partial Regex RetryableStatusRegex();
}

/// <summary>
/// StatusCode is filled only when the status-code path matched.
/// </summary>
internal sealed record CodexRetryableTerminalFailureClassification(
    bool IsRetryable,
    string? NormalizedReason,
    string? Diagnostic,
    int? StatusCode)
{
    public static CodexRetryableTerminalFailureClassification NotRetryable(string? diagnostic)
        => new(false, NormalizedReason: null, diagnostic, StatusCode: null);
}
