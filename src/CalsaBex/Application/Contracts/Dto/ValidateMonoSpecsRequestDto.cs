/*
 * Names the project path whose MonoSpecs setup is to be validated.
 */
namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class ValidateMonoSpecsRequestDto
{
    [Id(0)] public string ProjectPath { get; set; } = string.Empty;
}
