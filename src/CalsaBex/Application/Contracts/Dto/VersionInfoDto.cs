/*
 * Reports the product version, an optional build date and deployment information.
 */
using System;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class VersionInfoDto
{
    [Id(0)] public string ProductVersion { get; set; } = string.Empty;
    [Id(1)] public DateTime? BuildDate { get; set; }
    [Id(2)] public DeploymentInfoDto DeploymentInfo { get; set; }
}
