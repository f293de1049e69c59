/*
 * Capabilities of the running environment; the nullable flags can hold null for unknown as
 * distinct from false, while CanLaunchHostPaths is a plain bool that always holds a value.
 */
namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class EnvironmentCapabilitiesDto
{
    [Id(0)] public string Platform { get; set; } = string.Empty;
    [Id(1)] public string? ContainerMountPath { get; set; }
    [Id(2)] public bool? ContainerFirstRunEnabled { get; set; }
    [Id(3)] public bool? HasWriteAccessToProjectRoot { get; set; }
    [Id(4)] public bool? HasGitInstalled { get; set; }
    [Id(5)] public bool? HasVsCodeInstalled { get; set; }
    [Id(6)] public bool CanLaunchHostPaths { get; set; }
}
