using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class MonoSpecsDataDto
{
    [Id(0)] public MonoSpecsConfigDto Config { get; set; }
    [Id(1)] public List<MonoSpecsManagementRepositoryDto> Repositories { get; set; } = [];
    [Id(2)] public Dictionary<string, string> Metadata { get; set; } = new();
}
