/*
 * Serializable outcome of reordering task sources: a success flag, optional error text, the
 * resulting items and diagnostics.
 */
using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class CalreroTaskSourceOrderResponseDto
{
    [Id(0)] public bool Succeeded { get; set; }
    [Id(1)] public string? Error { get; set; }
    [Id(2)] public List<CalreroTaskSourceDto> Items { get; set; } = [];
    [Id(3)] public List<CalreroTaskSourceDiagnosticDto> Diagnostics { get; set; } = [];
}
