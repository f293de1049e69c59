/*
 * Serializable outcome of one task source operation: a success flag, the source id and
 * description, diagnostics and optional error text.
 */
using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class CalreroTaskSourceOperationResponseDto
{
    [Id(0)] public bool Succeeded { get; set; }
    [Id(1)] public string? SourceId { get; set; }
    [Id(2)] public CalreroTaskSourceDto Source { get; set; }
    [Id(3)] public List<CalreroTaskSourceDiagnosticDto> Diagnostics { get; set; } = [];
    [Id(4)] public string? Error { get; set; }
}
