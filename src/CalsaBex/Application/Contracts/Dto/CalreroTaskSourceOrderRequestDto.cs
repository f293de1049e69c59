/*
 * Serializable request listing task source ids in the order requested.
 */
using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class CalreroTaskSourceOrderRequestDto
{
    [Id(0)] public List<string> SourceIds { get; set; } = [];
}
