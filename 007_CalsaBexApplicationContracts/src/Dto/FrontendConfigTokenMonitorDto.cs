using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class FrontendConfigTokenMonitorDto
{
    [Id(0)] public bool Enabled { get; set; }
    [Id(1)] public string? HostHubAddress { get; set; }
    [Id(2)] public bool HasHostHubSecret { get; set; }
    [Id(3)] public string? MagpieAddress { get; set; }
    [Id(4)] public bool HasMagpieApiKey { get; set; }
    [Id(5)] public string? UsageSource { get; set; }
    [Id(6)] public string? QuotaSource { get; set; }
    [Id(7)] public string? QuotaProgressMode { get; set; }
    [Id(8)] public string? HostHubSecret { get; set; }
    [Id(9)] public string ClearHostHubSecret { get; set; } = string.Empty;
    [Id(10)] public string? MagpieApiKey { get; set; }
    [Id(11)] public string ClearMagpieApiKey { get; set; } = string.Empty;
    [Id(12)] public List<string> ExtraProperties { get; set; } = [];
}
