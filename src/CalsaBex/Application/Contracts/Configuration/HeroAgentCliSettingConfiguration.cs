/*
 * Configuration entry for one agent CLI, bound from settings. Unset text fields default to empty
 * strings and unset lists and dictionaries to empty collections, so readers need no null checks on
 * them.
 */
using System.Collections.Generic;
using CalsaBex.Models;

namespace CalsaBex.Application.Contracts.Configuration;

/// <summary>
/// One configured agent CLI; DefaultEnabled applies until the user stores an override for Id.
/// </summary>
public class HeroAgentCliSettingConfiguration
{
    public string Id { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string Family { get; set; } = string.Empty;
    public string Icon { get; set; } = string.Empty;
    public string SourceLabel { get; set; } = string.Empty;
    public AIProviderType ProviderType { get; set; }
    public int SortOrder { get; set; }
    /// <summary>
    /// Uses the default case-sensitive key comparison, unlike the profession entries'
    /// case-insensitive parameter dictionaries.
    /// </summary>
    public Dictionary<string, string> DefaultParameters { get; set; } = new();
    public bool DefaultEnabled { get; set; }
    public bool IsBeta { get; set; }
    public List<string> Features { get; set; } = [];
    public string? BuiltInSkillsReasonCode { get; set; }
}
