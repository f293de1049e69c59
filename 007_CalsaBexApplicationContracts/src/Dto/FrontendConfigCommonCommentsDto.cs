using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class FrontendConfigCommonCommentsDto
{
    [Id(0)] public List<string> LineComments { get; set; } = [];
    [Id(1)] public List<string> FileComments { get; set; } = [];
    [Id(2)] public string LastModified { get; set; } = string.Empty;
    [Id(3)] public string Mode { get; set; } = string.Empty;
    [Id(4)] public int? IntervalMinutes { get; set; }
    [Id(5)] public bool Enabled { get; set; }
    [Id(6)] public string? HostHubAddress { get; set; }
    [Id(7)] public bool HasHostHubSecret { get; set; }
    [Id(8)] public string? MagpieAddress { get; set; }
    [Id(9)] public bool HasMagpieApiKey { get; set; }
    [Id(10)] public string? UsageSource { get; set; }
    [Id(11)] public string QuotaSource { get; set; } = string.Empty;
    [Id(12)] public string? QuotaProgressMode { get; set; }
    [Id(13)] public List<string> Sources { get; set; } = [];
    [Id(14)] public List<string> ExtraProperties { get; set; } = [];
}
