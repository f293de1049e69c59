using System.Collections.Generic;
using Orleans;

namespace CalsaBex.Orleans
{
    /// <summary>
    /// Copy of the trusted skill provider registry as returned by the grain.
    /// </summary>
    [GenerateSerializer]
    [Alias("CalsaBex.Orleans.TrustedSkillProviderSnapshot")]
    public sealed class TrustedSkillProviderSnapshot
    {
        [Id(0)] public int Version { get; set; }
        [Id(1)] public List<TrustedSkillProviderEntryState> Entries { get; set; } = [];
    }

    /// <summary>
    /// One trusted provider with the rules that decide which skill sources belong to it.
    /// </summary>
    [GenerateSerializer]
    [Alias("CalsaBex.Orleans.TrustedSkillProviderEntryState")]
    public sealed class TrustedSkillProviderEntryState
    {
        [Id(0)] public string ProviderId { get; set; } = string.Empty;
        [Id(1)] public string DisplayName { get; set; } = string.Empty;
        [Id(2)] public string BadgeLabel { get; set; } = string.Empty;
        [Id(3)] public bool IsPreset { get; set; }
        [Id(4)] public bool IsEnabled { get; set; }
        [Id(5)] public int SortOrder { get; set; }
        [Id(6)] public List<TrustedSkillProviderMatchRuleState> MatchRules { get; set; } = [];
    }

    [GenerateSerializer]
    [Alias("CalsaBex.Orleans.TrustedSkillProviderMatchRuleState")]
    public sealed class TrustedSkillProviderMatchRuleState
    {
        [Id(0)] public TrustedSkillProviderMatchRuleType MatchType { get; set; }
        [Id(1)] public string Value { get; set; } = string.Empty;
    }

    /// <summary>
    /// The provider a source resolved to and the rule that matched it.
    /// </summary>
    [GenerateSerializer]
    [Alias("CalsaBex.Orleans.TrustedSkillProviderResolutionSnapshot")]
    public sealed class TrustedSkillProviderResolutionSnapshot
    {
        [Id(0)] public string ProviderId { get; set; } = string.Empty;
        [Id(1)] public string DisplayName { get; set; } = string.Empty;
        [Id(2)] public string BadgeLabel { get; set; } = string.Empty;
        [Id(3)] public bool IsPreset { get; set; }
        [Id(4)] public TrustedSkillProviderMatchRuleType MatchedRuleType { get; set; }
        [Id(5)] public string MatchedRuleValue { get; set; } = string.Empty;
    }
}
