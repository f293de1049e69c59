/*
 * Builds a deployment description from EnvironmentDetector's deployment type, container check and
 * capability probe, copying the capability fields one by one into the DTO. The first result is
 * kept in a field, so later calls get the same object without probing again. The work runs
 * synchronously and is wrapped in completed tasks.
 */
using System.Threading.Tasks;
using CalsaBex.Application.Contracts;
using CalsaBex.Application.Contracts.Dto;
using Volo.Abp.DependencyInjection;

namespace CalsaBex.Web.Startup;

/// <summary>
/// Singleton service for environment/deployment info.
/// Caches results since environment doesn't change during runtime.
/// </summary>
public class EnvironmentInfoService : IEnvironmentInfoAppService, ISingletonDependency
{
    private DeploymentInfoDto? _cached;

    public Task<DeploymentInfoDto> GetDeploymentInfoAsync()
    {
        if (_cached != null)
            return Task.FromResult(_cached);

        // The enum value is turned into its name below, so Docker becomes "Docker".
        var type = EnvironmentDetector.GetDeploymentType();
        var isContainer = EnvironmentDetector.IsContainerEnvironment();
        var caps = EnvironmentDetector.DetectEnvironmentCapabilities();

        var result = new DeploymentInfoDto
        {
            DeploymentType = type.ToString(),
            IsContainer = isContainer,
            Capabilities = new EnvironmentCapabilitiesDto
            {
                Platform = caps.Platform,
                ContainerMountPath = caps.ContainerMountPath,
                ContainerFirstRunEnabled = caps.ContainerFirstRunEnabled,
                HasWriteAccessToProjectRoot = caps.HasWriteAccessToProjectRoot,
                HasGitInstalled = caps.HasGitInstalled,
                HasVsCodeInstalled = caps.HasVsCodeInstalled
            }
        };
        _cached = result;
        return Task.FromResult(result);
    }
}
