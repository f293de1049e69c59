using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class CalreroTaskSourceEnabledRequestDto
{
    [Id(0)] public bool Enabled { get; set; }
    [Id(1)] public List<string> SourceIds { get; set; } = [];
}
