namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class GitConfigMonitoringDto
{
    [Id(0)] public bool AutoRefreshEnabled { get; set; }
    [Id(1)] public int MaxMonitoredRepositories { get; set; }
}
