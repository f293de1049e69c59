/*
 * Asks to clone the repositories at the given Paths, with a flag to include optional repositories.
 */
using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class MonoSpecsCloneRepositoriesRequestDto
{
    [Id(0)] public List<string> Paths { get; set; } = [];
    [Id(1)] public bool IncludeOptional { get; set; }
}
