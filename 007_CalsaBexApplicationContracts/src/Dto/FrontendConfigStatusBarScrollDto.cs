using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class FrontendConfigStatusBarScrollDto
{
    [Id(0)] public bool Enabled { get; set; }
    [Id(1)] public FrontendConfigStatusBarScrollSourcesDto Sources { get; set; }
    [Id(2)] public List<string> ExtraProperties { get; set; } = [];
}
