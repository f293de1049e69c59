/*
 * Describes the deployment type, whether it runs in a container, and the environment's
 * capabilities.
 */
namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class DeploymentInfoDto
{
    [Id(0)] public string DeploymentType { get; set; } = string.Empty;
    [Id(1)] public bool IsContainer { get; set; }
    [Id(2)] public EnvironmentCapabilitiesDto Capabilities { get; set; }
}
