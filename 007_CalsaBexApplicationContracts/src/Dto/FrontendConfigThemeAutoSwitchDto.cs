using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class FrontendConfigThemeAutoSwitchDto
{
    [Id(0)] public bool Enabled { get; set; }
    [Id(1)] public string Mode { get; set; } = string.Empty;
    [Id(2)] public int? IntervalMinutes { get; set; }
    [Id(3)] public List<string> ExtraProperties { get; set; } = [];
}
