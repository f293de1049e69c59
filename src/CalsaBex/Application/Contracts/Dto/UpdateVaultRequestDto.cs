/*
 * Carries a vault's new name, type, Git URL and physical path; each defaults to an empty string.
 */
namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class UpdateVaultRequestDto
{
    [Id(0)] public string Name { get; set; } = string.Empty;
    [Id(1)] public string Type { get; set; } = string.Empty;
    [Id(2)] public string GitUrl { get; set; } = string.Empty;
    [Id(3)] public string PhysicalPath { get; set; } = string.Empty;
}
