namespace CalsaBex.Application.Services;

/// <summary>
/// The global skill folders of the agent CLIs, by agent, and the limits of the skills CLI runs
/// that remove a skill. A relative or "~/" folder is taken from the user's home folder.
/// </summary>
public sealed class LocalSkillCommandAdapterOptions
{
    public Dictionary<string, string> GlobalSkillDirectories { get; set; } = new(StringComparer.OrdinalIgnoreCase)
    {
        ["claude-code"] = "~/.claude/skills",
        ["agents"] = "~/.agents/skills"
    };

    public TimeSpan CommandTimeout { get; set; } = TimeSpan.FromMinutes(2);

    public int MaxCapturedOutputCharacters { get; set; } = 16_000;
}
