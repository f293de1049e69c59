/*
 * Serializable description of one task source: its id, display name, path and kind, whether it is
 * enabled and removable, its status, task count, position and its own diagnostics. Status and
 * SourceKind are plain strings.
 */
using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class CalreroTaskSourceDto
{
    [Id(0)] public string Id { get; set; } = string.Empty;
    [Id(1)] public string DisplayName { get; set; } = string.Empty;
    [Id(2)] public string Path { get; set; } = string.Empty;
    [Id(3)] public string SourceKind { get; set; } = string.Empty;
    [Id(4)] public bool Enabled { get; set; }
    [Id(5)] public bool Removable { get; set; }
    [Id(6)] public string Status { get; set; } = string.Empty;
    [Id(7)] public int TaskCount { get; set; }
    [Id(8)] public int Position { get; set; }
    [Id(9)] public List<CalreroTaskSourceDiagnosticDto> Diagnostics { get; set; } = [];
}
