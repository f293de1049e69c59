using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class FrontendConfigStatusBarScrollSourcesDto
{
    [Id(0)] public List<TipEntryDto> Tips { get; set; } = [];
    [Id(1)] public string? Promote { get; set; }
}
