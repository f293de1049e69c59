/*
 * Carries an agent CLI id and a sync token for a hero model sync.
 */
namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class SyncHeroModelDto
{
    [Id(0)] public string AgentCliId { get; set; } = string.Empty;
    [Id(1)] public string SyncToken { get; set; } = string.Empty;
}
