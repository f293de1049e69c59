/*
 * Serializable diagnostic for a task source: a code, a message and the path it concerns.
 */
namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class CalreroTaskSourceDiagnosticDto
{
    [Id(0)] public string Code { get; set; } = string.Empty;
    [Id(1)] public string Message { get; set; } = string.Empty;
    [Id(2)] public string Path { get; set; } = string.Empty;
}
