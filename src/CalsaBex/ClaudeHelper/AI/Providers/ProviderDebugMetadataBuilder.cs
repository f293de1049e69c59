/*
 * Builds and updates debug metadata that records which provider session a request asked for and
 * which session the provider actually reported. Create trims its inputs, turns blank ones into
 * null, and hashes the provider name, a fixed "runtime" scope, the binding key and any extra
 * runtime inputs into a fingerprint. TryCaptureLifecycle then reads session lifecycle messages and
 * stores the reported session id together with a resume mode. The resume mode is one of started,
 * resumed or restarted, chosen by comparing the requested and reported ids. The serialize helpers
 * sort before joining, so input order does not change their output.
 */
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using TallaTia.Libs.Core.Transport;

namespace CalsaBex.ClaudeHelper.AI.Providers;

internal static class ProviderDebugMetadataBuilder
{
    public static ProviderDebugMetadataContext Create(
        string providerName,
        string? requestedProviderSessionId,
        string? sessionBindingKey,
        string? poolSessionId,
        params string?[] runtimeInputs)
    {
        // A blank provider name falls back to "provider", so the fingerprint never starts with an
        // empty component.
        var normalizedProviderName = NormalizeOptional(providerName) ?? "provider";
        var normalizedBindingKey = NormalizeOptional(sessionBindingKey);
        var normalizedPoolSessionId = NormalizeOptional(poolSessionId);
        var normalizedRequestedSession = NormalizeOptional(requestedProviderSessionId);
        var runtimeFingerprint = BuildFingerprint(
            normalizedProviderName,
            "runtime",
            normalizedBindingKey,
            runtimeInputs);

        // The normalized requested session fills both of the first two positions and the last
        // argument starts as null.
        return new ProviderDebugMetadataContext(
            normalizedRequestedSession,
            normalizedRequestedSession,
            normalizedBindingKey,
            runtimeFingerprint,
            normalizedPoolSessionId,
            null);
    }

    public static bool TryCaptureLifecycle(
        CliMessage message,
        ProviderDebugMetadataContext context,
        out ProviderDebugMetadataContext updatedContext)
    {
        updatedContext = context;

        // Type names are compared case-insensitively, and any other message type leaves the
        // context unchanged and returns false.
        if (!string.Equals(message.Type, "session.started", StringComparison.OrdinalIgnoreCase)
            && !string.Equals(message.Type, "session.resumed", StringComparison.OrdinalIgnoreCase)
            && !string.Equals(message.Type, "session.reused", StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }

        string? resolvedSessionId = null;
        // Content that is not an object, such as null or an array, leaves the id null; snake_case
        // session_id is tried before camelCase sessionId.
        if (message.Content.ValueKind == JsonValueKind.Object)
        {
            resolvedSessionId = GetString(message.Content, "session_id")
                ?? GetString(message.Content, "sessionId");
        }

        // The resume mode is judged against the requested id from the incoming context.
        updatedContext = context.WithObservedSession(
            resolvedSessionId,
            ResolveResumeMode(message.Type, context.RequestedProviderSessionId, resolvedSessionId));
        return true;
    }

    /// <summary>
    /// Example: session.started with requested "abc" and reported "abc" gives resumed, while
    /// reported "xyz" or no id gives restarted, and no requested id gives started. Resumed or
    /// reused messages always give resumed, and an unknown type gives started or restarted
    /// depending only on whether an id was requested.
    /// </summary>
    public static string ResolveResumeMode(
        string? messageType,
        string? requestedProviderSessionId,
        string? resolvedProviderSessionId)
    {
        if (string.Equals(messageType, "session.resumed", StringComparison.OrdinalIgnoreCase)
            || string.Equals(messageType, "session.reused", StringComparison.OrdinalIgnoreCase))
        {
            return ResumeModeResumed;
        }

        if (string.Equals(messageType, "session.started", StringComparison.OrdinalIgnoreCase))
        {
            if (!string.IsNullOrWhiteSpace(requestedProviderSessionId))
            {
                return !string.Equals(
                    NormalizeOptional(requestedProviderSessionId),
                    NormalizeOptional(resolvedProviderSessionId),
                    StringComparison.Ordinal)
                    ? ResumeModeRestarted
                    : ResumeModeResumed;
            }

            return ResumeModeStarted;
        }

        return string.IsNullOrWhiteSpace(requestedProviderSessionId)
            ? ResumeModeStarted
            : ResumeModeRestarted;
    }

    /// <summary>
    /// Applies the session.started rule when there is no message type: no requested id gives
    /// started, a matching trimmed id gives resumed, and anything else gives restarted.
    /// </summary>
    public static string ResolveResumeModeFromRequestedSession(
        string? requestedProviderSessionId,
        string? resolvedProviderSessionId)
    {
        if (!string.IsNullOrWhiteSpace(requestedProviderSessionId))
        {
            return !string.Equals(
                NormalizeOptional(requestedProviderSessionId),
                NormalizeOptional(resolvedProviderSessionId),
                StringComparison.Ordinal)
                ? ResumeModeRestarted
                : ResumeModeResumed;
        }

        return ResumeModeStarted;
    }

    /// <summary>
    /// Null input gives an empty string. Blank entries are dropped and duplicates kept, so [" b",
    /// "a", null, "a"] becomes "a|a|b".
    /// </summary>
    public static string SerializeValues(IEnumerable<string?>? values)
    {
        if (values is null)
        {
            return string.Empty;
        }

        return string.Join(
            "|",
            values
                .Select(NormalizeOptional)
                .Where(static value => value is not null)
                .Select(static value => value!)
                .OrderBy(static value => value, StringComparer.Ordinal));
    }

    /// <summary>
    /// Pairs are sorted by key, and a blank value becomes an empty one, so {b: null, a: " x "}
    /// becomes "a=x|b=".
    /// </summary>
    public static string SerializeKeyValuePairs(IReadOnlyDictionary<string, string?>? values)
    {
        if (values is null || values.Count == 0)
        {
            return string.Empty;
        }

        return string.Join(
            "|",
            values
                .OrderBy(static pair => pair.Key, StringComparer.Ordinal)
                .Select(static pair => $"{pair.Key}={NormalizeOptional(pair.Value) ?? string.Empty}"));
    }

    /// <summary>
    /// Returns the first non-blank value, trimmed, or null when every value is blank or none are
    /// given.
    /// </summary>
    public static string? FirstNonEmpty(params string?[] values)
    {
        foreach (var value in values)
        {
            var normalized = NormalizeOptional(value);
            if (normalized is not null)
            {
                return normalized;
            }
        }

        return null;
    }

    public static string? NormalizeOptional(string? value)
        => string.IsNullOrWhiteSpace(value) ? null : value.Trim();

    /// <summary>
    /// Blank components stay as empty strings so each value keeps its position in the
    /// newline-joined text. Only the first 12 bytes of the SHA-256 digest are kept, which gives 24
    /// uppercase hex characters.
    /// </summary>
    private static string BuildFingerprint(
        string providerName,
        string scope,
        string? primaryComponent,
        IEnumerable<string?> components)
    {
        var serialized = string.Join(
            "\n",
            new[]
            {
                NormalizeOptional(providerName) ?? string.Empty,
                NormalizeOptional(scope) ?? string.Empty,
                NormalizeOptional(primaryComponent) ?? string.Empty,
            }.Concat(
                components.Select(static component => NormalizeOptional(component) ?? string.Empty)));

        var digest = SHA256.HashData(Encoding.UTF8.GetBytes(serialized));
        return Convert.ToHexString(digest[..12]);
    }

    private static string? GetString(JsonElement element, string propertyName)
    {
        // A missing property or a non-string value such as a number or JSON null gives null.
        if (!element.TryGetProperty(propertyName, out var value) || value.ValueKind != JsonValueKind.String)
        {
            return null;
        }

        return NormalizeOptional(value.GetString());
    }

    private const string ResumeModeStarted = "started";
    private const string ResumeModeResumed = "resumed";
    private const string ResumeModeRestarted = "restarted";
}
