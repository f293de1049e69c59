namespace CalsaBex.Application.Options;

/// <summary>
/// Where the built-in skills are read from, bound from the "BuiltInSkills" section: the packaged
/// folder, or the source folder when Mode is Source. Blank roots fall back to the default folder.
/// </summary>
public class BuiltInSkillsOptions
{
    public BuiltInSkillsMode Mode { get; set; } = BuiltInSkillsMode.Packaged;

    public string? PackagedRoot { get; set; }

    public string? SourceRoot { get; set; }
}
