/*
 * Request for creating a hero, with the name, executor type, avatar options, soul text, the CLI
 * and model equipment ids and a configuration. Length limits and required markers are checked by
 * DataAnnotations validation.
 */
using System.ComponentModel.DataAnnotations;
using CalsaBex.Models;

namespace CalsaBex.Application.Contracts.Dto;

public class CreateHeroDto
{
    [Required]
    [StringLength(200)]
    public string Name { get; set; } = string.Empty;

    [Required]
    public AIProviderType ExecutorType { get; set; }

    [StringLength(200)]
    public string? Icon { get; set; }

    [StringLength(2000)]
    public string? Description { get; set; }

    public HeroCustomAvatarDto? CustomAvatar { get; set; }

    /// <summary>
    /// UseCustomAvatar and RemoveCustomAvatar are independent flags. Nothing in this type stops
    /// both from being true, so the consumer decides which one wins.
    /// </summary>
    public bool UseCustomAvatar { get; set; }

    public bool RemoveCustomAvatar { get; set; }

    [StringLength(8000)]
    public string? Soul { get; set; }

    [StringLength(64)]
    public string? SoulCatalogId { get; set; }

    [StringLength(200)]
    public string? Model { get; set; }

    /// <summary>
    /// 是否启用
    /// </summary>
    public bool IsEnabled { get; set; } = true;

    /// <summary>
    /// Defaults to 0 and IsEnabled defaults to true, so omitted values create an enabled hero at
    /// sort position 0.
    /// </summary>
    public int SortOrder { get; set; } = 0;

    [Required]
    [StringLength(200)]
    public string CliEquipmentId { get; set; } = string.Empty;

    [Required]
    [StringLength(200)]
    public string ModelEquipmentId { get; set; } = string.Empty;

    [StringLength(100)]
    public string? AgentCliFamily { get; set; }

    [StringLength(100)]
    public string? ModelFamily { get; set; }

    [StringLength(1000)]
    public string? AgentCliModelSummary { get; set; }

    [StringLength(200)]
    public string? StyleEquipmentId { get; set; }

    /// <summary>
    /// Because Configuration defaults to a new instance, [Required] passes when a client omits it.
    /// It fails only if null is set explicitly.
    /// </summary>
    [Required]
    public HeroConfigurationDto Configuration { get; set; } = new();
}
