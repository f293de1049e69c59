/*
 * Hero record holding identity, display and soul text, equipment references, a nested
 * configuration and levelling figures; it carries no Orleans serialization attributes. Name,
 * CliEquipmentId and ModelEquipmentId are [Required], which rejects empty strings by default, so
 * their string.Empty initializers fail validation until real values are set.
 */
using System;
using System.ComponentModel.DataAnnotations;
using CalsaBex.Models;

namespace CalsaBex.Application.Contracts.Dto;

public class HeroDto
{
    public Guid Id { get; set; }

    [Required]
    [StringLength(200)]
    public string Name { get; set; } = string.Empty;

    public AIProviderType ExecutorType { get; set; }

    [StringLength(200)]
    public string Icon { get; set; }

    [StringLength(2000)]
    public string Description { get; set; }

    public HeroCustomAvatarDto CustomAvatar { get; set; }

    public bool UseCustomAvatar { get; set; }

    [StringLength(8000)]
    public string Soul { get; set; }

    [StringLength(2000)]
    public string SoulPath { get; set; }

    [StringLength(64)]
    public string SoulCatalogId { get; set; }

    [StringLength(200)]
    public string SoulDisplayName { get; set; }

    [StringLength(100)]
    public string SoulStyleType { get; set; }

    [StringLength(1000)]
    public string SoulSummary { get; set; }

    [StringLength(200)]
    public string Model { get; set; }

    [Required]
    [StringLength(200)]
    public string CliEquipmentId { get; set; } = string.Empty;

    [Required]
    [StringLength(200)]
    public string ModelEquipmentId { get; set; } = string.Empty;

    public bool IsEnabled { get; set; }

    public bool IsBuiltIn { get; set; }

    public bool IsReadOnly { get; set; }

    public int SortOrder { get; set; }

    public Guid? SourceHeroId { get; set; }

    /// <summary>
    /// AgentCliFamily, ModelFamily, AgentCliModelSummary and StyleEquipmentId have counterparts in
    /// Configuration (including Style.EquipmentId); nothing in this class keeps the two copies in
    /// step.
    /// </summary>
    [StringLength(100)]
    public string AgentCliFamily { get; set; }

    [StringLength(100)]
    public string ModelFamily { get; set; }

    [StringLength(1000)]
    public string AgentCliModelSummary { get; set; }

    [StringLength(200)]
    public string StyleEquipmentId { get; set; }

    public HeroConfigurationDto Configuration { get; set; } = new();

    public DateTime CreationTime { get; set; }

    public DateTime? LastModificationTime { get; set; }

    /// <summary>
    /// The level and experience figures are plain stored values: this class derives none of them
    /// from TotalExperience, so whoever fills it must keep CurrentLevelStartExperience,
    /// NextLevelExperience, the progress percent and the remaining amount consistent.
    /// </summary>
    public int CurrentLevel { get; set; }

    public long TotalExperience { get; set; }

    public long CurrentLevelStartExperience { get; set; }

    public long NextLevelExperience { get; set; }

    public double ExperienceProgressPercent { get; set; }

    public long RemainingExperienceToNextLevel { get; set; }

    public long LastExperienceGain { get; set; }

    public DateTime? LastExperienceGainAtUtc { get; set; }
}
