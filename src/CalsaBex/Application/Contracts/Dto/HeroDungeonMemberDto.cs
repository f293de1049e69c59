/*
 * Describes one hero as a dungeon roster member: validated identity text, an executor type,
 * enabled, missing and default flags, level and experience figures, and an optional fallback
 * source, all carried through Orleans field ids.
 */
using System.ComponentModel.DataAnnotations;
using Orleans;
using CalsaBex.Models;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
[Alias("PCode.Application.Contracts.Dto.HeroDungeonMemberDto")]
public class HeroDungeonMemberDto
{
    [Required]
    [StringLength(200)]
    [Id(0)] public string HeroId { get; set; } = string.Empty;

    [Id(1)]
    [Required]
    [StringLength(200)]
    public string Name { get; set; } = string.Empty;
    [Id(2)] [StringLength(200)] public string? Icon { get; set; }
    [Id(3)] [StringLength(2000)] public string? Description { get; set; }
    /// <summary>
    /// Left unset, this holds the enum's zero value.
    /// </summary>
    [Id(4)] public AIProviderType ExecutorType { get; set; }
    [Id(5)] public bool IsEnabled { get; set; }
    [Id(6)] public bool IsMissing { get; set; }
    [Id(7)] public bool IsDefault { get; set; }
    [Id(8)] public int CurrentLevel { get; set; }
    /// <summary>
    /// The experience figures are stored as given; the class derives none of them, so the
    /// percentage and remaining amount match the totals only if the producer sets them together.
    /// </summary>
    [Id(9)] public long TotalExperience { get; set; }
    [Id(10)] public long CurrentLevelStartExperience { get; set; }
    [Id(11)] public long NextLevelExperience { get; set; }
    [Id(12)] public double ExperienceProgressPercent { get; set; }
    [Id(13)] public long RemainingExperienceToNextLevel { get; set; }
    /// <summary>
    /// Nullable and capped at 200 characters when validated.
    /// </summary>
    [StringLength(200)]
    [Id(14)] public string? FallbackSource { get; set; }
}
