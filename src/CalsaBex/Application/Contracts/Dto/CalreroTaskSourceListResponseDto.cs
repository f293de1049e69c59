/*
 * Serializable listing of task sources, with a diagnostics list separate from each item's own.
 */
using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class CalreroTaskSourceListResponseDto
{
    [Id(0)] public List<CalreroTaskSourceDto> Items { get; set; } = [];
    [Id(1)] public List<CalreroTaskSourceDiagnosticDto> Diagnostics { get; set; } = [];
}
