using Orleans;

namespace CalsaBex.Orleans.State;

/// <summary>
/// Persistent state stored by the keyed trusted skill provider grain.
/// </summary>
[GenerateSerializer]
[Alias("PCode.Orleans.State.TrustedSkillProviderState")]
public sealed class TrustedSkillProviderState
{
    /// <summary>
    /// Incrementing revision counter.
    /// </summary>
    [Id(0)]
    public int Version { get; set; }

    /// <summary>
    /// List of configured providers, including preset and custom entries.
    /// </summary>
    [Id(2)]
    public List<TrustedSkillProviderEntryState> Entries { get; set; } = [];

    /// <summary>
    /// Indicates whether built-in presets have been seeded into storage.
    /// </summary>
    [Id(1)]
    public bool HasInitializedPresets { get; set; }

    /// <summary>
    /// A snapshot holds deep copies, so callers cannot change grain state through the returned
    /// entries.
    /// </summary>
    public TrustedSkillProviderSnapshot ToSnapshot()
    {
        return new TrustedSkillProviderSnapshot
        {
            Version = Version,
            Entries = Entries.Select(CloneEntry).ToList(),
        };
    }

    public static TrustedSkillProviderEntryState CloneEntry(TrustedSkillProviderEntryState entry)
    {
        ArgumentNullException.ThrowIfNull(entry);

        return new TrustedSkillProviderEntryState
        {
            ProviderId = entry.ProviderId,
            DisplayName = entry.DisplayName,
            BadgeLabel = entry.BadgeLabel,
            IsPreset = entry.IsPreset,
            IsEnabled = entry.IsEnabled,
            SortOrder = entry.SortOrder,
            MatchRules = entry.MatchRules.Select(CloneRule).ToList(),
        };
    }

    public static TrustedSkillProviderMatchRuleState CloneRule(TrustedSkillProviderMatchRuleState rule)
    {
        ArgumentNullException.ThrowIfNull(rule);

        return new TrustedSkillProviderMatchRuleState
        {
            MatchType = rule.MatchType,
            Value = rule.Value,
        };
    }
}
