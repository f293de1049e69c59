/*
 * Collects repository clone results, each with a path, status and message; the list starts empty.
 */
using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class MonoSpecsCloneRepositoriesResponseDto
{
    [Id(0)] public List<MonoSpecsCloneRepositoryResultDto> Results { get; set; } = [];
}
