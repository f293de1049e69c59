namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class ValidateMonoSpecsRequestDto
{
    [Id(0)] public string ProjectPath { get; set; } = string.Empty;
    [Id(1)] public IReadOnlyDictionary<string, string>? Headers { get; set; }
}
