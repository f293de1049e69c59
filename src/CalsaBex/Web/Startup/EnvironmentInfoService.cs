/*
 * Builds a deployment description from EnvironmentDetector (deployment type, container flag and
 * detected capabilities) and copies it into a DeploymentInfoDto returned as an already-completed
 * task. The first call does the detection and stores the DTO; later calls on the same instance
 * return that stored object without detecting again.
 */
using System.Threading.Tasks;
using CalsaBex.Application.Contracts;
using CalsaBex.Application.Contracts.Dto;
using Volo.Abp.DependencyInjection;

namespace CalsaBex.Web.Startup;

/// <summary>
/// Backend implementation of <see cref="IEnvironmentInfoAppService"/>. Computed once, cached for
/// the host's lifetime — deployment environment and capabilities don't change at runtime.
/// </summary>
public class EnvironmentInfoService : IEnvironmentInfoAppService, ISingletonDependency
{
    /// <summary>
    /// Null until the first GetDeploymentInfoAsync call has built the DTO; after that it holds the
    /// object handed to every caller.
    /// </summary>
    private DeploymentInfoDto? _cached;

    public Task<DeploymentInfoDto> GetDeploymentInfoAsync()
    {
        if (_cached != null) return Task.FromResult(_cached);

        // The detected type is exposed as its ToString() name, so callers get the member name
        // rather than a number.
        var deploymentType = EnvironmentDetector.GetDeploymentType();
        var isContainer = EnvironmentDetector.IsContainerEnvironment();
        var capabilities = EnvironmentDetector.DetectEnvironmentCapabilities();

        var dto = new DeploymentInfoDto
        {
            DeploymentType = deploymentType.ToString(),
            IsContainer = isContainer,
            Capabilities = new EnvironmentCapabilitiesDto
            {
                Platform = capabilities.Platform,
                ContainerMountPath = capabilities.ContainerMountPath,
                ContainerFirstRunEnabled = capabilities.ContainerFirstRunEnabled,
                HasWriteAccessToProjectRoot = capabilities.HasWriteAccessToProjectRoot,
                HasGitInstalled = capabilities.HasGitInstalled,
                HasVsCodeInstalled = capabilities.HasVsCodeInstalled
            }
        };
        // Stored only after the whole DTO is built, so a throw in detection leaves the cache empty
        // and the next call retries.
        _cached = dto;
        return Task.FromResult(dto);
    }
}
