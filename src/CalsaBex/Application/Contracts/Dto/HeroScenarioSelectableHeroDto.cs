/*
 * Orleans-serializable summary of a hero offered for scenario selection, with ID, name, icon,
 * description, executor type, enabled, built-in and read-only flags and sort order. Id and Name
 * are [Required], so their empty defaults fail validation until set, and the Alias and [Id(n)]
 * values must stay stable for serialized data.
 */
using CalsaBex.Models;
using System.ComponentModel.DataAnnotations;
using Orleans;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
[Alias("PCode.Application.Contracts.Dto.HeroScenarioSelectableHeroDto")]
public class HeroScenarioSelectableHeroDto
{
    [Id(0), Required, StringLength(200)]
    public string Id { get; set; } = string.Empty;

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
    public bool IsBuiltIn { get; set; }

    [Id(7)]
    public bool IsReadOnly { get; set; }

    [Id(8)]
    public int SortOrder { get; set; }
}
