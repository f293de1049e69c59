namespace CalsaBex.Application.Services;

/// <summary>
/// Limits of the skills CLI runs that install a gallery skill: how long one run may take and how much of its
/// output is kept for diagnostics.
/// </summary>
public sealed class SkillInstallServiceOptions
{
    public TimeSpan InstallTimeout { get; set; } = TimeSpan.FromMinutes(5);

    public int MaxCapturedOutputCharacters { get; set; } = 16_000;
}
