using CalsaBex.Application.Contracts.Dto;

namespace CalsaBex.Application.Contracts;

/// <summary>
/// Service for exposing runtime deployment information.
/// </summary>
public interface IEnvironmentInfoAppService
{
    /// <summary>
    /// Takes no arguments and no cancellation token.
    /// </summary>
    Task<DeploymentInfoDto> GetDeploymentInfoAsync();
}
