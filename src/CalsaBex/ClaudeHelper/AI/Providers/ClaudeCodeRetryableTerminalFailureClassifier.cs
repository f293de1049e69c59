/*
 * Decides whether a terminal Claude Code CLI message describes a transient upstream failure worth
 * retrying. Classify skips any message whose Type is not "error" and pulls a diagnostic string out
 * of the JSON content. It then tries an explicit 502/503/504 status match, and after that a set of
 * known transient phrases. Either path gives a retryable result whose reason is rewritten into a
 * fixed wording. Anything else is not retryable but still carries the diagnostic.
 */
using System.Text.RegularExpressions;
using System.Text.Json;
using TallaTia.Libs.Core.Transport;

namespace CalsaBex.ClaudeHelper.AI.Providers;

internal static partial class ClaudeCodeRetryableTerminalFailureClassifier
{
    private static readonly HashSet<int> RetryableStatusCodes = [502, 503, 504];

    public static ClaudeCodeRetryableTerminalFailureClassification Classify(CliMessage message)
    {
        // The comparison ignores case, so "Error" counts too. Other message types return with a
        // null diagnostic because their content is never read.
        if (!string.Equals(message.Type, "error", StringComparison.OrdinalIgnoreCase))
        {
            return ClaudeCodeRetryableTerminalFailureClassification.NotRetryable(diagnostic: null);
        }

        // The fallback text holds no status code and no transient phrase, so a message with no
        // readable diagnostic always ends as not retryable.
        var diagnostic = TryExtractDiagnostic(message.Content) ?? "terminal Claude Code failure";
        if (TryResolveRetryableStatus(diagnostic, out var statusCode, out var normalizedReason))
        {
            return new ClaudeCodeRetryableTerminalFailureClassification(true, normalizedReason, diagnostic, statusCode);
        }

        if (ContainsEquivalentTransientDiagnostic(diagnostic))
        {
            return new ClaudeCodeRetryableTerminalFailureClassification(
                true,
                NormalizeEquivalentReason(diagnostic),
                diagnostic,
                StatusCode: null);
        }

        return ClaudeCodeRetryableTerminalFailureClassification.NotRetryable(diagnostic);
    }

    /// <summary>
    /// Both outs stay null whenever this returns false. For "upstream returned 503 Service
    /// Unavailable" the regex captures code 503 and reason "Service Unavailable", which gives
    /// statusCode 503 and "unexpected status 503 Service Unavailable".
    /// </summary>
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
        // The reason group is optional and the match ignores case. "504 gateway timeout" keeps the
        // lowercase captured text. "504: upstream" captures no reason and falls back to "Gateway
        // Timeout".
        var rawReason = match.Groups["reason"].Success
            ? match.Groups["reason"].Value.Trim()
            : parsedStatusCode switch
            {
                502 => "Bad Gateway",
                503 => "Service Unavailable",
                504 => "Gateway Timeout",
                _ => "Transient upstream failure"
            };

        normalizedReason = $"unexpected status {parsedStatusCode} {rawReason}";
        return true;
    }

    private static bool ContainsEquivalentTransientDiagnostic(string diagnostic)
        => diagnostic.Contains("temporarily unavailable", StringComparison.OrdinalIgnoreCase)
           || diagnostic.Contains("gateway timeout", StringComparison.OrdinalIgnoreCase)
           || diagnostic.Contains("bad gateway", StringComparison.OrdinalIgnoreCase)
           || diagnostic.Contains("service unavailable", StringComparison.OrdinalIgnoreCase)
           || diagnostic.Contains("connection reset", StringComparison.OrdinalIgnoreCase)
           || diagnostic.Contains("timed out", StringComparison.OrdinalIgnoreCase)
           || diagnostic.Contains("econnreset", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Checks run in a fixed priority, so a diagnostic holding several phrases takes the first one:
    /// "connection reset, then timed out" yields "connection reset". Gateway phrases map to the
    /// same wording TryResolveRetryableStatus builds for their codes.
    /// </summary>
    private static string NormalizeEquivalentReason(string diagnostic)
    {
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

        if (diagnostic.Contains("temporarily unavailable", StringComparison.OrdinalIgnoreCase))
        {
            return "temporarily unavailable";
        }

        if (diagnostic.Contains("connection reset", StringComparison.OrdinalIgnoreCase)
            || diagnostic.Contains("econnreset", StringComparison.OrdinalIgnoreCase))
        {
            return "connection reset";
        }

        if (diagnostic.Contains("timed out", StringComparison.OrdinalIgnoreCase))
        {
            return "request timed out";
        }

        return diagnostic;
    }

    /// <summary>
    /// Looks for text in priority order: content.message, content.stderr, content.error as a
    /// string, content.error.message, and last content itself as a JSON string. A blank message or
    /// stderr falls through to the next source. Null means no source had text.
    /// </summary>
    private static string? TryExtractDiagnostic(JsonElement content)
    {
        if (TryGetString(content, "message", out var message))
        {
            return message;
        }

        if (TryGetString(content, "stderr", out var stderr))
        {
            return stderr;
        }

        if (content.ValueKind == JsonValueKind.Object
            && content.TryGetProperty("error", out var error))
        {
            if (error.ValueKind == JsonValueKind.String)
            {
                return Normalize(error.GetString());
            }

            if (TryGetString(error, "message", out var errorMessage))
            {
                return errorMessage;
            }
        }

        return content.ValueKind == JsonValueKind.String
            ? Normalize(content.GetString())
            : null;
    }

    /// <summary>
    /// The ValueKind check runs first because TryGetProperty throws on a non-object element. The
    /// call succeeds only for a non-blank JSON string, which is returned trimmed.
    /// </summary>
    private static bool TryGetString(JsonElement element, string propertyName, out string value)
    {
        value = string.Empty;
        if (element.ValueKind != JsonValueKind.Object
            || !element.TryGetProperty(propertyName, out var propertyValue)
            || propertyValue.ValueKind != JsonValueKind.String)
        {
            return false;
        }

        var normalized = Normalize(propertyValue.GetString());
        if (normalized is null)
        {
            return false;
        }

        value = normalized;
        return true;
    }

    private static string? Normalize(string? value)
        => string.IsNullOrWhiteSpace(value) ? null : value.Trim();

    /// <summary>
    /// A code must be followed directly by whitespace or a colon. "503 Service" and "503:" match,
    /// but "503." does not.
    /// </summary>
    [GeneratedRegex(@"(?<code>502|503|504)(?:\s+|:)(?<reason>Bad Gateway|Service Unavailable|Gateway Timeout)?", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
    private static partial Regex RetryableStatusRegex();
}

/// <summary>
/// Diagnostic can be set even when the result is not retryable. StatusCode is filled only on the
/// status-code path.
/// </summary>
internal sealed record ClaudeCodeRetryableTerminalFailureClassification(
    bool IsRetryable,
    string? NormalizedReason,
    string? Diagnostic,
    int? StatusCode)
{
    public static ClaudeCodeRetryableTerminalFailureClassification NotRetryable(string? diagnostic)
        => new(false, NormalizedReason: null, diagnostic, StatusCode: null);
}
