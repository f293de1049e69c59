/*
 * Pairs one file path of a spec change with its text content.
 */
namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class UnlinkedOpenSpecChangeFileDto
{
    [Id(0)] public string FilePath { get; set; } = string.Empty;
    [Id(1)] public string Content { get; set; } = string.Empty;
}
