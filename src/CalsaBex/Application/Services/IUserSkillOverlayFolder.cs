/*
 * Prepares an overlay from launch skills for a named CLI, in one of the two plugin layouts in
 * UserSkillOverlayLayout.
 */
using System.Collections.Generic;

namespace CalsaBex.Application.Services;

public interface IUserSkillOverlayFolder
{
    UserSkillOverlayResult Prepare(
        IReadOnlyList<LaunchSkill> skills,
        UserSkillOverlayLayout layout,
        string cliName);
}

public enum UserSkillOverlayLayout
{
    ClaudePlugin,
    OmpPlugin
}
