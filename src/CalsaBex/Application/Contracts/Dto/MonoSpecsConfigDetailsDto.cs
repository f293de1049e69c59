/*
 * A MonoSpecs configuration's version and repository directory, held as two strings that are empty
 * by default.
 */
namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class MonoSpecsConfigDetailsDto
{
    [Id(0)] public string Version { get; set; } = string.Empty;
    [Id(1)] public string RepoDirectory { get; set; } = string.Empty;
}
