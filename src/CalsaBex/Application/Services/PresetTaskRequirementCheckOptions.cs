namespace CalsaBex.Application.Services;

/// <summary>
/// Where the requirement check looks for installed skills. A relative or "~/" path is taken from the
/// user's home folder.
/// </summary>
public sealed class PresetTaskRequirementCheckOptions
{
    public List<string> SkillDirectories { get; set; } = ["~/.claude/skills", "~/.agents/skills"];
}
