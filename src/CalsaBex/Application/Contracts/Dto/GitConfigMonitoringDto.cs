namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class GitConfigMonitoringDto
{
    // A missing monitoring section or key reads as the monitoring policy's defaults: on, 15 repositories.
    [Id(0)] public bool AutoRefreshEnabled { get; set; } = true;
    [Id(1)] public int MaxMonitoredRepositories { get; set; } = 15;
}
