namespace CalsaBex.Orleans;

/// <summary>
/// Matches a skill source string against the trusted provider registry.
/// </summary>
internal static class TrustedSkillProviderResolutionHelper
{
    /// <summary>
    /// Trims the value; null becomes an empty string.
    /// </summary>
    internal static string Normalize(string? value) => value?.Trim() ?? string.Empty;

    /// <summary>
    /// Returns the first enabled entry, in registry order, with a rule that matches the source;
    /// null when the source is blank or no rule matches.
    /// </summary>
    internal static TrustedSkillProviderResolutionSnapshot? Resolve(TrustedSkillProviderSnapshot snapshot, string? source)
    {
        ArgumentNullException.ThrowIfNull(snapshot);
        var normalizedSource = Normalize(source);
        if (normalizedSource.Length == 0)
        {
            return null;
        }

        var ownerPath = StripHost(normalizedSource);
        foreach (var entry in snapshot.Entries)
        {
            if (!entry.IsEnabled)
            {
                continue;
            }

            foreach (var rule in entry.MatchRules)
            {
                if (Matches(rule, normalizedSource, ownerPath))
                {
                    return new TrustedSkillProviderResolutionSnapshot
                    {
                        ProviderId = entry.ProviderId,
                        DisplayName = entry.DisplayName,
                        BadgeLabel = entry.BadgeLabel,
                        IsPreset = entry.IsPreset,
                        MatchedRuleType = rule.MatchType,
                        MatchedRuleValue = rule.Value,
                    };
                }
            }
        }

        return null;
    }

    private static bool Matches(TrustedSkillProviderMatchRuleState rule, string source, string ownerPath)
    {
        var value = Normalize(rule.Value);
        if (value.Length == 0)
        {
            return false;
        }

        return rule.MatchType switch
        {
            TrustedSkillProviderMatchRuleType.Exact => string.Equals(source, value, StringComparison.OrdinalIgnoreCase),
            TrustedSkillProviderMatchRuleType.Prefix => source.StartsWith(value, StringComparison.OrdinalIgnoreCase),
            TrustedSkillProviderMatchRuleType.OwnerPrefix => ownerPath.StartsWith(value, StringComparison.OrdinalIgnoreCase),
            _ => false,
        };
    }

    /// <summary>
    /// "https://github.com/vercel/skills" and "github.com/vercel/skills" both become
    /// "vercel/skills"; a source without a host is returned as it is.
    /// </summary>
    private static string StripHost(string source)
    {
        var path = source;
        var schemeEnd = path.IndexOf("://", StringComparison.Ordinal);
        if (schemeEnd >= 0)
        {
            path = path[(schemeEnd + 3)..];
            var slash = path.IndexOf('/');
            return slash >= 0 ? path[(slash + 1)..] : string.Empty;
        }

        var firstSlash = path.IndexOf('/');
        if (firstSlash > 0 && path[..firstSlash].Contains('.'))
        {
            return path[(firstSlash + 1)..];
        }

        return path;
    }
}
