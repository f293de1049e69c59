/*
 * Orleans-serializable hero entry in a scenario roster, with display data, executor type and
 * enabled, missing and default flags. Its Id numbers run from 0 to 7 and then 14, and they must
 * stay unchanged. HeroId and Name fail [Required] while left empty.
 */
using CalsaBex.Models;
using System.ComponentModel.DataAnnotations;
using Orleans;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
[Alias("PCode.Application.Contracts.Dto.HeroScenarioMemberDto")]
public class HeroScenarioMemberDto
{
    [Id(0), Required, StringLength(200)]
    public string HeroId { get; set; } = string.Empty;

    [Id(1), Required, StringLength(200)]
    public string Name { get; set; } = string.Empty;

    [StringLength(200)]
    [Id(2)]
    public string Icon { get; set; }

    [StringLength(2000)]
    [Id(3)]
    public string Description { get; set; }

    [Id(4)]
    public AIProviderType ExecutorType { get; set; }

    [Id(5)]
    public bool IsEnabled { get; set; }

    [Id(6)]
    public bool IsMissing { get; set; }

    [Id(7)]
    public bool IsDefault { get; set; }

    [Id(14), StringLength(200)]
    public string FallbackSource { get; set; }
}
