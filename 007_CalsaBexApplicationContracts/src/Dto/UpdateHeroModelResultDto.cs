using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class UpdateHeroModelResultDto
{
    [Id(0)] public List<string> Settings { get; set; } = [];
    [Id(1)] public string SyncImpact { get; set; } = string.Empty;
}
