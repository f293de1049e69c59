/*
 * Result of validating a path: validity, a status value, a message and the path type, plus whether
 * a MonoSpecs configuration was found and its path, repository directory and archive commit
 * setting.
 */
namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class PathValidationResponseDto
{
    [Id(0)] public bool IsValid { get; set; }
    [Id(1)] public PathValidationStatus Status { get; set; }
    [Id(2)] public string Message { get; set; } = string.Empty;
    [Id(3)] public string PathType { get; set; } = string.Empty;
    [Id(4)] public bool HasMonoSpecsConfig { get; set; }
    [Id(5)] public string MonoSpecsConfigPath { get; set; } = string.Empty;
    [Id(6)] public string MonoSpecsRepoDirectory { get; set; } = string.Empty;
    [Id(7)] public bool MonoSpecsCommitWhenArchive { get; set; }
}
