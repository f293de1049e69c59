using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class GitConfigMonitoringDto
{
    [Id(0)] public bool AutoRefreshEnabled { get; set; }
    [Id(1)] public int MaxMonitoredRepositories { get; set; }
    [Id(2)] public List<string> Items { get; set; } = [];
    [Id(3)] public string LastSelectedId { get; set; } = string.Empty;
    [Id(4)] public string DefaultBehavior { get; set; } = string.Empty;
    [Id(5)] public string DefaultPush { get; set; } = string.Empty;
    [Id(6)] public string DefaultPullRebaseBeforePush { get; set; } = string.Empty;
    [Id(7)] public string DefaultSignedOffBy { get; set; } = string.Empty;
    [Id(8)] public string DefaultCoAuthoredBy { get; set; } = string.Empty;
}
