/*
 * Prepares a plugin folder from a list of launch skills and returns a string synchronously.
 */
using CalsaBex.Application.Contracts.Dto;

namespace CalsaBex.Application.Services;

public interface IBuiltInSkillPreparedPluginFolder
{
    string Prepare(IReadOnlyList<LaunchSkill> skills);
}
