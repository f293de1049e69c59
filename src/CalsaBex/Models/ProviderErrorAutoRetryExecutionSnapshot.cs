/*
 * Builds, stores and reads back a normalized provider-error auto-retry configuration. Normalize is
 * the single construction path. It checks retry count, intervals and tail delay through
 * ProviderErrorAutoRetryPolicy, with the documented default policy as fallback, and canonicalizes
 * CLI key and language. ToMetadata and ToRequestSettings store the whole record as JSON under one
 * key; the Try methods read that key first, then fall back to flat enabled/strategy entries,
 * re-running Normalize on anything deserialized.
 */
namespace CalsaBex.Models;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

/// <summary>
/// Fully normalized execution-time snapshot for provider-error auto-retry.
/// </summary>
public sealed record ProviderErrorAutoRetryExecutionSnapshot
{
    /// <summary>
    /// Built through Normalize from the documented defaults; each Try method hands this value out
    /// whenever it returns false.
    /// </summary>
    public static ProviderErrorAutoRetryExecutionSnapshot Default { get; } =
        Normalize(
            enabled: true,
            cliKey: null,
            maxRetries: ProviderErrorAutoRetrySnapshot.DocumentedDefaultPolicy.MaxRetries,
            intervals: ProviderErrorAutoRetrySnapshot.DocumentedDefaultPolicy.Intervals,
            tailDelaySeconds: ProviderErrorAutoRetrySnapshot.DocumentedDefaultPolicy.TailDelaySeconds,
            languagePreference: null);

    public bool Enabled { get; init; }

    public string CliKey { get; init; }

    public int MaxRetries { get; init; }

    public IReadOnlyList<int> Intervals { get; init; } = Array.Empty<int>();

    public int TailDelaySeconds { get; init; }

    public string LanguagePreference { get; init; }

    public string ContinuationPrompt => ResolveContinuationPrompt(LanguagePreference);

    /// <summary>
    /// Attempts are 1-based and must lie in 1..MaxRetries, otherwise this throws. With Intervals
    /// [5, 10], TailDelaySeconds 30 and MaxRetries 4, attempts 1 to 4 wait 5, 10, 30 and 30
    /// seconds, while attempt 0 or 5 throws.
    /// </summary>
    public TimeSpan GetDelayForRetryAttempt(int retryAttempt)
    {
        if (retryAttempt <= 0 || retryAttempt > MaxRetries)
        {
            throw new ArgumentOutOfRangeException(nameof(retryAttempt));
        }

        var seconds = retryAttempt <= Intervals.Count
            ? Intervals[retryAttempt - 1]
            : TailDelaySeconds;
        return TimeSpan.FromSeconds(seconds);
    }

    /// <summary>
    /// Uses the key that TryFromMetadata reads first, so a round trip restores this snapshot.
    /// </summary>
    public Dictionary<string, string> ToMetadata()
    {
        var json = JsonSerializer.Serialize(this);
        return new Dictionary<string, string>(StringComparer.Ordinal)
        {
            ["providerErrorAutoRetryExecutionSnapshot"] = json,
        };
    }

    public Dictionary<string, string> ToRequestSettings()
    {
        var json = JsonSerializer.Serialize(this);
        return new Dictionary<string, string>(StringComparer.Ordinal)
        {
            ["providerErrorAutoRetryExecutionSnapshot"] = json,
        };
    }

    public static ProviderErrorAutoRetryExecutionSnapshot Normalize(
        bool enabled,
        string? cliKey,
        int maxRetries,
        IReadOnlyList<int>? intervals,
        int tailDelaySeconds,
        string? languagePreference = null)
    {
        // If TryNormalize rejects the candidate, the whole documented default policy replaces it,
        // so one bad field also discards the caller's other retry values.
        var candidate = new ProviderErrorAutoRetryPolicy
        {
            MaxRetries = maxRetries,
            Intervals = intervals ?? Array.Empty<int>(),
            TailDelaySeconds = tailDelaySeconds,
        };

        var normalized = ProviderErrorAutoRetryPolicy.TryNormalize(candidate, ProviderErrorAutoRetrySnapshot.DocumentedDefaultPolicy, out var policy)
            ? policy
            : ProviderErrorAutoRetrySnapshot.DocumentedDefaultPolicy;

        return new ProviderErrorAutoRetryExecutionSnapshot
        {
            Enabled = enabled,
            CliKey = ProviderErrorAutoRetrySnapshot.NormalizeCliKey(cliKey),
            MaxRetries = normalized.MaxRetries,
            Intervals = normalized.Intervals.ToArray(),
            TailDelaySeconds = normalized.TailDelaySeconds,
            LanguagePreference = NormalizeLanguagePreference(languagePreference),
        };
    }

    /// <summary>
    /// Normalizing first makes the match case-insensitive and tolerant of surrounding spaces: "
    /// ZH-cn " selects the Chinese prompt, while null or any other value selects the English one.
    /// </summary>
    public static string ResolveContinuationPrompt(string? languagePreference)
    {
        return string.Equals(
            NormalizeLanguagePreference(languagePreference),
            "zh-CN",
            StringComparison.Ordinal)
            ? "刚才的处理被中断了，请根据当前上下文继续你的工作。"
            : "lagging, try to continue your jobs according to context";
    }

    /// <summary>
    /// Collapses any input to one of two values: "zh-CN" for a trimmed, case-insensitive match, and
    /// "en-US" for everything else, including null and empty.
    /// </summary>
    public static string NormalizeLanguagePreference(string? languagePreference)
    {
        return string.Equals(languagePreference?.Trim(), "zh-CN", StringComparison.OrdinalIgnoreCase)
            ? "zh-CN"
            : "en-US";
    }

    public static bool TryFromMetadata(
        IReadOnlyDictionary<string, string>? metadata,
        out ProviderErrorAutoRetryExecutionSnapshot snapshot)
    {
        snapshot = Default;
        if (metadata is null)
        {
            return false;
        }

        // ✅ Preferred: explicit execution snapshot
        if (metadata.TryGetValue("providerErrorAutoRetryExecutionSnapshot", out var serialized)
            && TryDeserialize(serialized, out snapshot))
        {
            return true;
        }

        // ✅ Fallback: flat metadata
        if (metadata.TryGetValue("providerErrorAutoRetryEnabled", out var enabledRaw)
            || metadata.TryGetValue("providerErrorAutoRetryStrategy", out var strategyRaw))
        {
            // The condition above short-circuits, so when the enabled key exists the strategy
            // lookup never runs; both values are fetched again here. A serialized snapshot that is
            // blank or fails to deserialize also reaches this branch if flat keys exist.
            _ = metadata.TryGetValue("providerErrorAutoRetryEnabled", out var e);
            _ = metadata.TryGetValue("providerErrorAutoRetryStrategy", out var s);

            // Missing or unparseable text such as "yes" falls back to
            // ProviderErrorAutoRetrySnapshot.Default.Enabled; bool.TryParse accepts "true" or
            // "false" in any letter case.
            var enabled = bool.TryParse(e, out var parsed)
                        ? parsed
                        : ProviderErrorAutoRetrySnapshot.Default.Enabled;

            var policySnapshot = ProviderErrorAutoRetrySnapshot.Normalize(enabled, s);
            snapshot = policySnapshot.ResolveExecutionSnapshot();
            // Returns true whenever either flat key is present, even if its value could not be
            // parsed.
            return true;
        }

        return false;
    }

    /// <summary>
    /// Follows the same order as TryFromMetadata, but values arrive as objects. Each value is
    /// accepted either as a CLR value or as a JsonElement of the matching kind.
    /// </summary>
    public static bool TryFromSettings(
        IDictionary<string, object>? settings,
        out ProviderErrorAutoRetryExecutionSnapshot snapshot)
    {
        snapshot = Default;
        if (settings is null)
        {
            return false;
        }

        // ✅ Preferred: explicit execution snapshot
        if (settings.TryGetValue("providerErrorAutoRetryExecutionSnapshot", out var raw)
            && TryDeserialize(raw switch
            {
                string s => s,
                JsonElement je when je.ValueKind == JsonValueKind.String => je.GetString(),
                _ => null
            }, out snapshot))
        {
            return true;
        }

        // ✅ Fallback: flat settings
        if (settings.TryGetValue("providerErrorAutoRetryEnabled", out var enabledRaw)
            || settings.TryGetValue("providerErrorAutoRetryStrategy", out var strategyRaw))
        {
            _ = settings.TryGetValue("providerErrorAutoRetryEnabled", out var rawEnabled);
            _ = settings.TryGetValue("providerErrorAutoRetryStrategy", out var rawStrategy);

            // Accepts a bool, a parseable string, or a JSON true/false element. A JsonElement
            // holding the string "true" is not parsed and takes the default.
            var parsedEnabled = rawEnabled switch
            {
                bool b => b,
                string s when bool.TryParse(s, out var p) => p,
                JsonElement je when je.ValueKind == JsonValueKind.True => true,
                JsonElement je when je.ValueKind == JsonValueKind.False => false,
                _ => ProviderErrorAutoRetrySnapshot.Default.Enabled
            };

            var strategy = rawStrategy switch
            {
                string s => s,
                JsonElement je when je.ValueKind == JsonValueKind.String => je.GetString(),
                _ => null
            };

            var policy = ProviderErrorAutoRetrySnapshot.Normalize(parsedEnabled, strategy);
            snapshot = policy.ResolveExecutionSnapshot();
            return true;
        }

        return false;
    }

    /// <summary>
    /// Uses default JsonSerializer options, so property names must match the PascalCase names that
    /// Serialize writes. The JSON literal null deserializes to null and returns false. Decoded
    /// values go through Normalize again, so stored snapshots obey the same rules as freshly built
    /// ones.
    /// </summary>
    private static bool TryDeserialize(string? serialized, out ProviderErrorAutoRetryExecutionSnapshot snapshot)
    {
        snapshot = Default;
        if (string.IsNullOrWhiteSpace(serialized))
        {
            return false;
        }

        try
        {
            var envelope = JsonSerializer.Deserialize<ProviderErrorAutoRetryExecutionSnapshot>(serialized);
            if (envelope is null)
            {
                return false;
            }

            snapshot = Normalize(envelope.Enabled, envelope.CliKey, envelope.MaxRetries, envelope.Intervals, envelope.TailDelaySeconds, envelope.LanguagePreference);
            return true;
        }
        catch (JsonException)
        {
            return false;
        }
    }
}
