/*
 * Orleans-serializable health status that adds a CLI identifier, display name, optional provider
 * type and display order to HealthStatusDto.
 */
using Orleans;
using CalsaBex.Models;

namespace CalsaBex.Application.Contracts.Dto;

/// <summary>
/// Orleans identifies this type by the alias and its fields by the Id values, so changing either
/// breaks serialized data.
/// </summary>
[GenerateSerializer]
[Alias("PCode.Application.Contracts.Dto.AgentCliMonitoringChannelDto")]
public class AgentCliMonitoringChannelDto : HealthStatusDto
{
    [Id(0)]
    public string CliId { get; set; } = string.Empty;

    [Id(1)]
    public string DisplayName { get; set; } = string.Empty;

    [Id(2)]
    public AIProviderType? ProviderType { get; set; }

    [Id(3)]
    public int DisplayOrder { get; set; }
}
