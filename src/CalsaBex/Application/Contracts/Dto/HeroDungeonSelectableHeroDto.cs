/*
 * Describes a hero offered for selection: validated id and name, optional icon and description,
 * executor type, enabled, built-in and read-only flags, a sort order and level and experience
 * figures, serialized through Orleans field ids.
 */
using System.ComponentModel.DataAnnotations;
using Orleans;
using CalsaBex.Models;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
[Alias("PCode.Application.Contracts.Dto.HeroDungeonSelectableHeroDto")]
public class HeroDungeonSelectableHeroDto
{
    /// <summary>
    /// Required rejects null, empty or whitespace-only ids; StringLength caps them at 200
    /// characters.
    /// </summary>
    [Id(0)]
    [Required]
    [StringLength(200)]
    public string Id { get; set; } = string.Empty;

    [Id(1)]
    [Required]
    [StringLength(200)]
    public string Name { get; set; } = string.Empty;
    [Id(2)] [StringLength(200)] public string? Icon { get; set; }
    [Id(3)] [StringLength(2000)] public string? Description { get; set; }
    [Id(4)] public AIProviderType ExecutorType { get; set; }
    [Id(5)] public bool IsEnabled { get; set; }
    /// <summary>
    /// IsBuiltIn and IsReadOnly are separate flags; nothing here makes one imply the other.
    /// </summary>
    [Id(6)] public bool IsBuiltIn { get; set; }
    [Id(7)] public bool IsReadOnly { get; set; }
    [Id(8)] public int SortOrder { get; set; }
    /// <summary>
    /// The level and experience values are stored as set; none is computed from another inside this
    /// type.
    /// </summary>
    [Id(9)] public int CurrentLevel { get; set; }
    [Id(10)] public long TotalExperience { get; set; }
    [Id(11)] public long CurrentLevelStartExperience { get; set; }
    [Id(12)] public long NextLevelExperience { get; set; }
    [Id(13)] public double ExperienceProgressPercent { get; set; }
    [Id(14)] public long RemainingExperienceToNextLevel { get; set; }
}
