/*
 * Sorts an exception from an OpenCode call into a record that says whether a retry is allowed,
 * gives a normalized reason, keeps the raw message and may carry a status code. Classify tests the
 * cases in a fixed order: caller cancellation, HttpRequestException, TaskCanceledException,
 * OpenCodeApiException by status, and finally a scan of the message text. The text path shares the
 * status set and the reason wording with the API path. A message such as "503 Service Unavailable"
 * therefore gives the same reason and code as an API exception with status 503.
 */
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using TallaTia.Libs.Providers.OpenCode;

namespace CalsaBex.ClaudeHelper.AI.Providers;

/// <summary>
/// Shared OpenCode retryable terminal failure classification.
/// Keeps authority-consumable diagnostics and retry semantics aligned across HTTP and CLI-style failures.
/// </summary>
internal static partial class OpenCodeRetryableTerminalFailureClassifier
{
    /// <summary>
    /// These are the retryable statuses for both the API path and the code parsed from text. The
    /// regex only captures these five codes, so a new code added here must also be added to the
    /// regex and to NormalizeStatusReason.
    /// </summary>
    private static readonly HashSet<int> RetryableStatusCodes = [404, 500, 502, 503, 504];

    public static OpenCodeRetryableTerminalFailureClassification Classify(
        Exception exception,
        bool cancellationRequested)
    {
        ArgumentNullException.ThrowIfNull(exception);

        // TaskCanceledException derives from OperationCanceledException, so this check must stay
        // before the timeout check. A cancellation the caller did not request falls through, and a
        // task cancellation is then treated as a retryable timeout.
        if (exception is OperationCanceledException && cancellationRequested)
        {
            return OpenCodeRetryableTerminalFailureClassification.NotRetryable(exception.Message);
        }

        if (exception is HttpRequestException)
        {
            return new OpenCodeRetryableTerminalFailureClassification(
                IsRetryable: true,
                NormalizedReason: "transport disconnected",
                Diagnostic: exception.Message,
                StatusCode: null);
        }

        if (exception is TaskCanceledException)
        {
            return new OpenCodeRetryableTerminalFailureClassification(
                IsRetryable: true,
                NormalizedReason: "request timed out",
                Diagnostic: exception.Message,
                StatusCode: null);
        }

        if (exception is OpenCodeApiException apiException)
        {
            if (RetryableStatusCodes.Contains((int)apiException.StatusCode))
            {
                return new OpenCodeRetryableTerminalFailureClassification(
                    IsRetryable: true,
                    NormalizedReason: NormalizeStatusReason(apiException.StatusCode),
                    Diagnostic: apiException.Message,
                    StatusCode: (int)apiException.StatusCode);
            }

            return OpenCodeRetryableTerminalFailureClassification.NotRetryable(apiException.Message);
        }

        var diagnostic = exception.Message;
        // Example: "upstream returned 502: Bad Gateway" contains "bad gateway" and the regex finds
        // 502. The result is retryable, with reason "unexpected status 502 Bad Gateway" and
        // StatusCode 502.
        if (ContainsEquivalentTransientDiagnostic(diagnostic))
        {
            return new OpenCodeRetryableTerminalFailureClassification(
                IsRetryable: true,
                NormalizedReason: NormalizeEquivalentReason(diagnostic),
                Diagnostic: diagnostic,
                StatusCode: TryResolveRetryableStatusCode(diagnostic));
        }

        return OpenCodeRetryableTerminalFailureClassification.NotRetryable(diagnostic);
    }

    private static bool ContainsEquivalentTransientDiagnostic(string diagnostic)
    {
        if (string.IsNullOrWhiteSpace(diagnostic))
        {
            return false;
        }

        // These are case-insensitive substring tests, so any message containing one of the phrases
        // counts as transient. That includes a message like "file not found" that has no HTTP
        // context.
        return diagnostic.Contains("temporarily unavailable", StringComparison.OrdinalIgnoreCase) ||
               diagnostic.Contains("gateway timeout", StringComparison.OrdinalIgnoreCase) ||
               diagnostic.Contains("bad gateway", StringComparison.OrdinalIgnoreCase) ||
               diagnostic.Contains("service unavailable", StringComparison.OrdinalIgnoreCase) ||
               diagnostic.Contains("internal server error", StringComparison.OrdinalIgnoreCase) ||
               diagnostic.Contains("connection refused", StringComparison.OrdinalIgnoreCase) ||
               diagnostic.Contains("connection reset", StringComparison.OrdinalIgnoreCase) ||
               diagnostic.Contains("timed out", StringComparison.OrdinalIgnoreCase) ||
               diagnostic.Contains("not found", StringComparison.OrdinalIgnoreCase);
    }

    private static string NormalizeEquivalentReason(string diagnostic)
    {
        // A status code found in the text wins over phrase reasons. For example, "connection reset
        // after 504 Gateway Timeout" gives the 504 reason, not "connection reset".
        var statusCode = TryResolveRetryableStatusCode(diagnostic);
        if (statusCode is not null)
        {
            return NormalizeStatusReason((HttpStatusCode)statusCode.Value);
        }

        if (diagnostic.Contains("connection refused", StringComparison.OrdinalIgnoreCase))
        {
            return "connection refused";
        }

        if (diagnostic.Contains("connection reset", StringComparison.OrdinalIgnoreCase))
        {
            return "connection reset";
        }

        if (diagnostic.Contains("timed out", StringComparison.OrdinalIgnoreCase))
        {
            return "request timed out";
        }

        // This is reached for phrases with no code, such as "Service Unavailable" or "temporarily
        // unavailable" alone. In those cases the trimmed message itself becomes the reason.
        return diagnostic.Trim();
    }

    private static int? TryResolveRetryableStatusCode(string diagnostic)
    {
        if (string.IsNullOrWhiteSpace(diagnostic))
        {
            return null;
        }

        var match = RetryableStatusRegex().Match(diagnostic);
        // The code must be followed by whitespace or a colon, and the reason text is optional. So
        // "status 500 error" matches, but "5003" does not.
        if (!match.Success || !int.TryParse(match.Groups["code"].Value, out var statusCode))
        {
            return null;
        }

        // The regex already limits the codes to this set. This check keeps the set as the single
        // rule for which codes count.
        return RetryableStatusCodes.Contains(statusCode) ? statusCode : null;
    }

    private static string NormalizeStatusReason(HttpStatusCode statusCode)
    {
        // The default arm formats other codes with the enum name, for example 429 becomes
        // "unexpected status 429 TooManyRequests".
        return statusCode switch
        {
            HttpStatusCode.NotFound => "unexpected status 404 Not Found",
            HttpStatusCode.InternalServerError => "unexpected status 500 Internal Server Error",
            HttpStatusCode.BadGateway => "unexpected status 502 Bad Gateway",
            HttpStatusCode.ServiceUnavailable => "unexpected status 503 Service Unavailable",
            HttpStatusCode.GatewayTimeout => "unexpected status 504 Gateway Timeout",
            _ => $"unexpected status {(int)statusCode} {statusCode}"
        };
    }

    [GeneratedRegex(@"(?<code>404|500|502|503|504)(?:\s+|:)(?<reason>Not Found|Internal Server Error|Bad Gateway|Service Unavailable|Gateway Timeout)?", RegexOptions.CultureInvariant | RegexOptions.IgnoreCase)]
    private static partial Regex RetryableStatusRegex();
}

/// <summary>
/// NormalizedReason and StatusCode are null for every non-retryable result. StatusCode is also null
/// for retryable transport failures, timeouts and phrase-only matches.
/// </summary>
internal sealed record OpenCodeRetryableTerminalFailureClassification(
    bool IsRetryable,
    string? NormalizedReason,
    string Diagnostic,
    int? StatusCode)
{
    /// <summary>
    /// This factory keeps only the message, with no reason and no code.
    /// </summary>
    public static OpenCodeRetryableTerminalFailureClassification NotRetryable(string diagnostic)
    {
        return new OpenCodeRetryableTerminalFailureClassification(
            IsRetryable: false,
            NormalizedReason: null,
            Diagnostic: diagnostic,
            StatusCode: null);
    }
}
