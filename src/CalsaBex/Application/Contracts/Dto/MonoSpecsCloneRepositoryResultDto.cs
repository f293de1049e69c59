/*
 * Outcome of cloning one repository: its path, a status string and a message, all empty by
 * default.
 */
namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class MonoSpecsCloneRepositoryResultDto
{
    [Id(0)] public string Path { get; set; } = string.Empty;
    [Id(1)] public string Status { get; set; } = string.Empty;
    [Id(2)] public string Message { get; set; } = string.Empty;
}
