using System;
using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class FrontendConfigQuickActionsDto
{
    [Id(0)] public List<FrontendConfigPostStateActionCatalogActionDto> Actions { get; set; } = [];
    [Id(1)] public string Version { get; set; } = string.Empty;
    [Id(2)] public DateTime LastUpdated { get; set; }
    [Id(3)] public bool GlobalEnabled { get; set; }
    [Id(4)] public List<ProjectDto> Projects { get; set; } = [];
    [Id(5)] public string DefaultIconMode { get; set; } = string.Empty;
    [Id(6)] public List<string> LineComments { get; set; } = [];
    [Id(7)] public List<string> FileComments { get; set; } = [];
    [Id(8)] public string LastModified { get; set; } = string.Empty;
    [Id(9)] public string Mode { get; set; } = string.Empty;
    [Id(10)] public int? IntervalMinutes { get; set; }
    [Id(11)] public bool Enabled { get; set; }
    [Id(12)] public string? HostHubAddress { get; set; }
    [Id(13)] public bool HasHostHubSecret { get; set; }
    [Id(14)] public string? MagpieAddress { get; set; }
    [Id(15)] public bool HasMagpieApiKey { get; set; }
    [Id(16)] public string? UsageSource { get; set; }
    [Id(17)] public string QuotaSource { get; set; } = string.Empty;
    [Id(18)] public string? QuotaProgressMode { get; set; }
    [Id(19)] public List<string> Sources { get; set; } = [];
    [Id(20)] public List<string> ExtraProperties { get; set; } = [];
}
