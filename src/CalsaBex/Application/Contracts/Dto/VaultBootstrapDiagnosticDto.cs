/*
 * Describes one vault bootstrap finding by severity, code and message, plus the relative path it
 * concerns.
 */
namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class VaultBootstrapDiagnosticDto
{
    [Id(0)] public string Severity { get; set; } = string.Empty;
    [Id(1)] public string Code { get; set; } = string.Empty;
    [Id(2)] public string Message { get; set; } = string.Empty;
    [Id(3)] public string RelativePath { get; set; } = string.Empty;
}
