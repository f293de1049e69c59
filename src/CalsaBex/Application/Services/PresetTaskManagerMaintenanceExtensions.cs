/*
 * String constants for preset tasks: agent requirement modes, prompt selector names, and
 * requirement types.
 */
using CalsaBex.Models;

namespace CalsaBex.Application.Services;

public static class PresetTaskAgentRequirementModes
{
    public const string Any = "any";
    public const string Allowlist = "allowlist";
}

public static class PresetTaskPromptSelectorNames
{
    public const string Agent = "agent";
    public const string Language = "language";
}

/// <summary>
/// Agent here has the same value, "agent", as PresetTaskPromptSelectorNames.Agent, but the two
/// constants are separate.
/// </summary>
public static class PresetTaskRequirementTypes
{
    public const string Cli = "cli";
    public const string Skills = "skills";
    public const string Agent = "agent";
}
