/*
 * Holds the auto-retry settings for provider errors: an enabled flag, a strategy name, a default
 * policy and per-CLI override policies. Normalize builds a snapshot from loose input. It trims the
 * strategy, checks the policies through ProviderErrorAutoRetryPolicy.TryNormalize, and rewrites
 * override keys to canonical CLI names. ResolveExecutionSnapshot then picks the override for one
 * CLI key, or falls back to the default policy, and passes the values to
 * ProviderErrorAutoRetryExecutionSnapshot.Normalize. Both paths resolve keys through
 * NormalizeCliKey.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace CalsaBex.Models;

public sealed record ProviderErrorAutoRetrySnapshot
{
    public const string DefaultStrategy = "default";
    /// <summary>
    /// Canonical keys are matched case-sensitively. For example, "kiroCli" is not a canonical key.
    /// </summary>
    private static readonly StringComparer CliKeyComparer = StringComparer.Ordinal;
    private static readonly StringComparer AliasComparer = StringComparer.OrdinalIgnoreCase;

    /// <summary>
    /// Alias lookup ignores case, so "DSH-CLI" and "dsh" both map to "DshCli".
    /// </summary>
    private static readonly IReadOnlyDictionary<string, string> CliKeyAliases = new Dictionary<string, string>(AliasComparer)
    {
        ["kiro-cli"] = "KiroCli",
        ["dsh"] = "DshCli",
        ["dsh-cli"] = "DshCli",
        ["dshcli"] = "DshCli",
    };

    /// <summary>
    /// Used when Normalize receives a default policy that TryNormalize rejects, and as the fallback
    /// passed to TryNormalize itself.
    /// </summary>
    public static ProviderErrorAutoRetryPolicy DocumentedDefaultPolicy { get; } = new()
    {
        MaxRetries = 5,
        Intervals = [30, 30, 30],
        TailDelaySeconds = 60,
    };

    public static IReadOnlySet<string> SupportedCanonicalCliKeys { get; } = new HashSet<string>(
    [
        "ClaudeCodeCli",
        "CodexCli",
        "CodebuddyCli",
        "GitHubCopilot",
        "OpenCodeCli",
        "HermesCli",
        "QoderCli",
        "KiroCli",
        "KimiCli",
        "GeminiCli",
        "DeepAgentsCli",
        "PiCli",
        "OmpCli",
        "JunieCli",
        "DshCli"
    ], CliKeyComparer);

    /// <summary>
    /// Adds the alias spellings to the canonical names. Membership in this set is ordinal, so "DSH"
    /// is not a member, even though NormalizeCliKey accepts it.
    /// </summary>
    public static IReadOnlySet<string> SupportedCliKeys { get; } = new HashSet<string>(
        SupportedCanonicalCliKeys.Concat(CliKeyAliases.Keys),
        CliKeyComparer);

    public static ProviderErrorAutoRetrySnapshot Default { get; } = new()
    {
        Enabled = true,
        Strategy = DefaultStrategy,
        DefaultPolicy = DocumentedDefaultPolicy,
        CliOverrides = new Dictionary<string, ProviderErrorAutoRetryPolicy>(CliKeyComparer),
    };

    public bool Enabled { get; init; }
    public string Strategy { get; init; } = DefaultStrategy;
    public ProviderErrorAutoRetryPolicy DefaultPolicy { get; init; } = DocumentedDefaultPolicy;
    /// <summary>
    /// Starts empty with the ordinal comparer. A lookup succeeds only with a canonical key.
    /// </summary>
    public IReadOnlyDictionary<string, ProviderErrorAutoRetryPolicy> CliOverrides { get; init; }
        = new Dictionary<string, ProviderErrorAutoRetryPolicy>(CliKeyComparer);

    /// <summary>
    /// The key is canonicalised first, so " dsh-cli " finds an override stored under "DshCli". A
    /// null, blank or unknown key uses DefaultPolicy, and null is passed on as the CLI key.
    /// </summary>
    public ProviderErrorAutoRetryExecutionSnapshot ResolveExecutionSnapshot(string? cliKey = null, string? languagePreference = null)
    {
        var normalizedCliKey = NormalizeCliKey(cliKey);
        var policy = normalizedCliKey is not null && CliOverrides.TryGetValue(normalizedCliKey, out var cliPolicy)
            ? cliPolicy
            : DefaultPolicy;

        return ProviderErrorAutoRetryExecutionSnapshot.Normalize(
            Enabled,
            normalizedCliKey,
            policy.MaxRetries,
            policy.Intervals,
            policy.TailDelaySeconds,
            languagePreference);
    }

    public static ProviderErrorAutoRetrySnapshot Normalize(bool? enabled, string? strategy)
        => Normalize(enabled, strategy, null, null);

    public static ProviderErrorAutoRetrySnapshot Normalize(
        bool? enabled,
        string? strategy,
        ProviderErrorAutoRetryPolicy? defaultPolicy,
        IReadOnlyDictionary<string, ProviderErrorAutoRetryPolicy>? cliOverrides)
    {
        var normalizedStrategy = string.IsNullOrWhiteSpace(strategy)
            ? DefaultStrategy
            : strategy.Trim();
        // If TryNormalize rejects the supplied policy, or it is null, the documented default is
        // used.
        var normalizedDefaultPolicy = ProviderErrorAutoRetryPolicy.TryNormalize(defaultPolicy, DocumentedDefaultPolicy, out var candidateDefaultPolicy)
            ? candidateDefaultPolicy!
            : DocumentedDefaultPolicy;

        // Rebuilt with the ordinal comparer, so keys stay canonical and ResolveExecutionSnapshot
        // can find them.
        var normalizedCliOverrides = new Dictionary<string, ProviderErrorAutoRetryPolicy>(CliKeyComparer);
        if (cliOverrides is not null)
        {
            foreach (var pair in cliOverrides)
            {
                if (string.IsNullOrWhiteSpace(pair.Key))
                {
                    continue;
                }

                var canonicalCliKey = NormalizeCliKey(pair.Key);
                if (canonicalCliKey is null)
                {
                    continue;
                }

                // Each override is normalized against the already-normalized default policy.
                // Overrides that fail are dropped. If "dsh" and "DshCli" both appear, both land on
                // "DshCli", and the one enumerated last wins.
                if (ProviderErrorAutoRetryPolicy.TryNormalize(pair.Value, normalizedDefaultPolicy, out var normalizedPolicy))
                {
                    normalizedCliOverrides[canonicalCliKey] = normalizedPolicy!;
                }
            }
        }

        return new ProviderErrorAutoRetrySnapshot
        {
            Enabled = enabled ?? true,
            Strategy = normalizedStrategy,
            DefaultPolicy = normalizedDefaultPolicy,
            CliOverrides = normalizedCliOverrides,
        };
    }

    /// <summary>
    /// Trims the key, then looks for an exact ordinal canonical match, then tries a
    /// case-insensitive alias lookup, and otherwise returns null. For example, "  Kiro-CLI "
    /// becomes "KiroCli", while "claudecodecli" returns null.
    /// </summary>
    public static string? NormalizeCliKey(string? cliKey)
    {
        if (string.IsNullOrWhiteSpace(cliKey))
        {
            return null;
        }

        var trimmedCliKey = cliKey.Trim();
        if (SupportedCanonicalCliKeys.Contains(trimmedCliKey))
        {
            return trimmedCliKey;
        }

        return CliKeyAliases.TryGetValue(trimmedCliKey, out var canonicalCliKey)
            ? canonicalCliKey
            : null;
    }
}
