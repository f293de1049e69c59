using System;
using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class FrontendConfigSessionSortingDto
{
    [Id(0)] public string Mode { get; set; } = string.Empty;
    [Id(1)] public List<FrontendConfigSessionSortRuleDto> SortRules { get; set; } = [];
    [Id(2)] public DateTime LastUpdated { get; set; }
    [Id(3)] public List<FrontendConfigPostStateActionCatalogActionDto> Actions { get; set; } = [];
    [Id(4)] public string Version { get; set; } = string.Empty;
    [Id(5)] public bool GlobalEnabled { get; set; }
    [Id(6)] public List<ProjectDto> Projects { get; set; } = [];
    [Id(7)] public string DefaultIconMode { get; set; } = string.Empty;
    [Id(8)] public List<string> LineComments { get; set; } = [];
    [Id(9)] public List<string> FileComments { get; set; } = [];
    [Id(10)] public string LastModified { get; set; } = string.Empty;
    [Id(11)] public int? IntervalMinutes { get; set; }
    [Id(12)] public bool Enabled { get; set; }
    [Id(13)] public string? HostHubAddress { get; set; }
    [Id(14)] public bool HasHostHubSecret { get; set; }
    [Id(15)] public string? MagpieAddress { get; set; }
    [Id(16)] public bool HasMagpieApiKey { get; set; }
    [Id(17)] public string? UsageSource { get; set; }
    [Id(18)] public string QuotaSource { get; set; } = string.Empty;
    [Id(19)] public string? QuotaProgressMode { get; set; }
    [Id(20)] public List<string> Sources { get; set; } = [];
    [Id(21)] public List<string> ExtraProperties { get; set; } = [];
}
