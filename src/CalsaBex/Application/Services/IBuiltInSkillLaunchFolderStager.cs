/*
 * Stages the enabled launch skills against a catalog root and returns a string, synchronously.
 */
using CalsaBex.Application.Contracts.Dto;

namespace CalsaBex.Application.Services;

public interface IBuiltInSkillLaunchFolderStager
{
    string Stage(
        IReadOnlyList<LaunchSkill> enabledSkills,
        string catalogRoot);
}
