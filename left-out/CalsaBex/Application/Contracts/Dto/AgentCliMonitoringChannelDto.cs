/*
 * Orleans-serializable health status for one agent CLI channel, adding its identifier, display
 * name, optional provider type and sort position.
 */
using Orleans;
using CalsaBex.Models;

namespace CalsaBex.Application.Contracts.Dto;
[GenerateSerializer]
public class AgentCliMonitoringChannelDto : HealthStatusDto
{
    [Id(0)]
    public string CliId { get; set; }
    [Id(1)]
    public string DisplayName { get; set; }
    [Id(2)]
    public AIProviderType? ProviderType { get; set; }
    [Id(3)]
    public int DisplayOrder { get; set; }
}
