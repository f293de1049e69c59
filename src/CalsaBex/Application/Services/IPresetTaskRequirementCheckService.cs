/*
 * Checks the requirements of a preset task definition asynchronously and returns a check result.
 */
using CalsaBex.Application.Contracts.Dto;

namespace CalsaBex.Application.Services;

public interface IPresetTaskRequirementCheckService
{
    Task<PresetTaskRequirementCheckResult> CheckAsync(
        PresetTaskDefinition definition,
        CancellationToken cancellationToken = default);
}
