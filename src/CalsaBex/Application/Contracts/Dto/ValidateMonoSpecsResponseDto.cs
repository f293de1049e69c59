/*
 * Reports a MonoSpecs validation: a validity flag, warnings and errors as text lists, and the
 * config details when present.
 */
using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class ValidateMonoSpecsResponseDto
{
    [Id(0)] public bool IsValid { get; set; }
    [Id(1)] public List<string> Warnings { get; set; } = [];
    [Id(2)] public List<string> Errors { get; set; } = [];
    [Id(3)] public MonoSpecsConfigDetailsDto? Config { get; set; }
}
