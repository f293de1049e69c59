/*
 * Joins a project's MonoSpecs configuration with repository information and counts. Config has no
 * initializer and is null until assigned.
 */
using System.Collections.Generic;
using CalsaBex.Models;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class MonoSpecsDataDto
{
    [Id(0)] public MonoSpecsConfigDto Config { get; set; }
    [Id(1)] public List<RepositoryInfoDto> Repositories { get; set; } = [];
    [Id(2)] public MonoSpecsMetadataDto Metadata { get; set; } = new();
}
