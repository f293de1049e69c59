/*
 * Turns raw telemetry values into consistent tag values under shared tag names. Most public
 * methods go through one private routine that lowercases the value and keeps letters, digits,
 * dots, dashes and underscores. It falls back to a fixed word when nothing usable remains. User
 * and trace-id values come out only when the options switch them on, and user ids may be salted
 * and hashed. Error types come first from the exception type, then from keywords in its message.
 */
using System.Diagnostics;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Extensions.Options;

namespace CalsaBex.Telemetry;

/// <summary>
/// Tag keys shared by metrics and traces; ProjectId is also the key ResolveProjectId reads from an
/// activity.
/// </summary>
public static class CalsaBexTelemetryTagNames
{
    public const string Provider = "provider";
    public const string Model = "model";
    public const string Operation = "operation";
    public const string Outcome = "outcome";
    public const string ErrorType = "error_type";
    public const string TokenType = "token_type";
    public const string AgentName = "agent_name";
    public const string ToolName = "tool_name";
    public const string ProjectId = "project_id";
    public const string User = "user";
    public const string TraceState = "trace_state";
    public const string TraceId = "trace_id";
}

public static class CalsaBexTelemetryTagNormalizer
{
    public static string NormalizeProvider(string? providerName)
    {
        return NormalizeDimension(providerName, "unknown");
    }

    public static string NormalizeModel(string? modelName)
    {
        return NormalizeDimension(modelName, "unknown");
    }

    public static string NormalizeOperation(string? operationName)
    {
        return NormalizeDimension(operationName, "unknown");
    }

    public static string NormalizeOutcome(string? outcome)
    {
        return NormalizeDimension(outcome, "unknown");
    }

    public static string NormalizeTokenType(string? tokenType)
    {
        return NormalizeDimension(tokenType, "unknown");
    }

    public static string NormalizeAgentName(string? agentName)
    {
        return NormalizeDimension(agentName, "unknown");
    }

    /// <summary>
    /// Tool names fall back to "tool" rather than "unknown".
    /// </summary>
    public static string NormalizeToolName(string? toolName)
    {
        return NormalizeDimension(toolName, "tool");
    }

    /// <summary>
    /// Unlike the other dimensions, project ids are only trimmed and lowercased with no character
    /// filtering, so " Proj A/1 " becomes "proj a/1".
    /// </summary>
    public static string NormalizeProjectId(string? projectId)
    {
        if (string.IsNullOrWhiteSpace(projectId))
        {
            return "unknown";
        }

        return projectId.Trim().ToLowerInvariant();
    }

    public static string? NormalizeUserDimension(string? userId, CalsaBexTelemetryOptions options)
    {
        // Null tells the caller to leave the user tag out entirely.
        if (!options.AIAgent.ExportUserDimension || string.IsNullOrWhiteSpace(userId))
        {
            return null;
        }

        // Lowercasing before hashing makes ids that differ only in case map to the same tag.
        var trimmed = userId.Trim().ToLowerInvariant();
        if (!options.AIAgent.HashUserDimension)
        {
            return NormalizeDimension(trimmed, "anonymous");
        }

        // A null salt counts as empty, so the hashed text is the salt, a colon, then the trimmed
        // lowercase id.
        var salt = options.AIAgent.UserHashSalt ?? string.Empty;
        var hashed = SHA256.HashData(Encoding.UTF8.GetBytes($"{salt}:{trimmed}"));
        // Only the first 8 of the 32 SHA-256 bytes are kept, giving a 16-character lowercase hex
        // tag.
        return Convert.ToHexString(hashed[..8]).ToLowerInvariant();
    }

    public static string NormalizeErrorType(Exception? exception, string? explicitType = null)
    {
        // An explicit type always wins over anything derived from the exception.
        if (!string.IsNullOrWhiteSpace(explicitType))
        {
            return NormalizeDimension(explicitType, "unknown");
        }

        if (exception is null)
        {
            return "unknown";
        }

        // Subclasses such as TaskCanceledException also land here.
        if (exception is OperationCanceledException)
        {
            return "cancelled";
        }

        if (exception is TimeoutException)
        {
            return "timeout";
        }

        // Message checks run in order and the first match wins, so "Connection timeout" gives
        // "timeout" rather than "provider_unavailable", and "Invalid token: unauthorized" gives
        // "auth"; matches are plain substrings, so "429" anywhere in the message means rate_limit.
        var message = exception.Message?.Trim() ?? string.Empty;
        if (message.Contains("timeout", StringComparison.OrdinalIgnoreCase))
        {
            return "timeout";
        }

        if (message.Contains("rate limit", StringComparison.OrdinalIgnoreCase) ||
            message.Contains("too many requests", StringComparison.OrdinalIgnoreCase) ||
            message.Contains("429", StringComparison.OrdinalIgnoreCase))
        {
            return "rate_limit";
        }

        if (message.Contains("unauthorized", StringComparison.OrdinalIgnoreCase) ||
            message.Contains("forbidden", StringComparison.OrdinalIgnoreCase) ||
            message.Contains("401", StringComparison.OrdinalIgnoreCase) ||
            message.Contains("403", StringComparison.OrdinalIgnoreCase))
        {
            return "auth";
        }

        if (message.Contains("validation", StringComparison.OrdinalIgnoreCase) ||
            message.Contains("invalid", StringComparison.OrdinalIgnoreCase) ||
            message.Contains("bad request", StringComparison.OrdinalIgnoreCase))
        {
            return "validation";
        }

        if (message.Contains("unavailable", StringComparison.OrdinalIgnoreCase) ||
            message.Contains("connection", StringComparison.OrdinalIgnoreCase) ||
            message.Contains("network", StringComparison.OrdinalIgnoreCase) ||
            message.Contains("502", StringComparison.OrdinalIgnoreCase) ||
            message.Contains("503", StringComparison.OrdinalIgnoreCase))
        {
            return "provider_unavailable";
        }

        // With no keyword match the type name is used, so a KeyNotFoundException with a
        // keyword-free message becomes "keynotfoundexception".
        return NormalizeDimension(exception.GetType().Name, "unknown");
    }

    /// <summary>
    /// Reports only whether an activity exists, not its sampling or status.
    /// </summary>
    public static string ResolveTraceState(Activity? activity)
    {
        if (activity is null)
        {
            return "none";
        }

        return "active";
    }

    public static string? ResolveTraceId(Activity? activity, CalsaBexTelemetryOptions options)
    {
        if (!options.AIAgent.ExportTraceIdDimension || activity is null)
        {
            return null;
        }

        // The trace id renders as 32 lowercase hex characters.
        return activity.TraceId.ToString();
    }

    public static string? ResolveProjectId(string? explicitProjectId, Activity? activity)
    {
        // An explicit id is returned as given, not normalized; otherwise the project_id tag set on
        // the activity is used as text, or null when absent.
        if (!string.IsNullOrWhiteSpace(explicitProjectId))
        {
            return explicitProjectId;
        }

        return activity?.GetTagItem(CalsaBexTelemetryTagNames.ProjectId)?.ToString();
    }

    private static string NormalizeDimension(string? value, string fallback)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return fallback;
        }

        // For example "  GPT 4o / Mini " becomes "gpt 4o / mini" here and "gpt-4o-mini" after the
        // loop; non-ASCII letters pass too, since char.IsLetterOrDigit accepts them.
        var normalized = value.Trim().ToLowerInvariant();
        var builder = new StringBuilder(normalized.Length);
        var previousWasDash = false;

        foreach (var character in normalized)
        {
            var isAllowed = char.IsLetterOrDigit(character) || character is '-' or '.' or '_';
            if (isAllowed)
            {
                builder.Append(character);
                previousWasDash = false;
                continue;
            }

            // Only runs of replaced characters collapse to one dash; a literal dash resets the
            // flag, so "a - b" becomes "a---b".
            if (!previousWasDash)
            {
                builder.Append('-');
                previousWasDash = true;
            }
        }

        // Only dashes are trimmed from the ends, not dots or underscores, and input like "!!!"
        // trims to empty and returns the fallback.
        var result = builder.ToString().Trim('-');
        return string.IsNullOrWhiteSpace(result) ? fallback : result;
    }
}
