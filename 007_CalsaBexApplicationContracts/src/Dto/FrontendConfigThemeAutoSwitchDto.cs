using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class FrontendConfigThemeAutoSwitchDto
{
    [Id(0)] public bool Enabled { get; set; }
    [Id(1)] public string Mode { get; set; } = string.Empty;
    [Id(2)] public int? IntervalMinutes { get; set; }
    [Id(3)] public string? HostHubAddress { get; set; }
    [Id(4)] public bool HasHostHubSecret { get; set; }
    [Id(5)] public string? MagpieAddress { get; set; }
    [Id(6)] public bool HasMagpieApiKey { get; set; }
    [Id(7)] public string? UsageSource { get; set; }
    [Id(8)] public string QuotaSource { get; set; } = string.Empty;
    [Id(9)] public string? QuotaProgressMode { get; set; }
    [Id(10)] public List<string> Sources { get; set; } = [];
    [Id(11)] public List<string> ExtraProperties { get; set; } = [];
}
