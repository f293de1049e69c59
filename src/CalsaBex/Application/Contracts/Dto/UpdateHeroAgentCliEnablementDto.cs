/*
 * Carries a single flag that switches an agent CLI on or off.
 */
namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class UpdateHeroAgentCliEnablementDto
{
    [Id(0)] public bool IsEnabled { get; set; }
}
