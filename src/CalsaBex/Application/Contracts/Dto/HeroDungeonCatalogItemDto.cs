/*
 * Describes one dungeon catalog entry, pairing DataAnnotations rules (required fields and maximum
 * lengths) with Orleans field ids, so one type carries both its validation limits and its
 * serialization layout; the rules take effect only when a validator runs.
 */
using System.ComponentModel.DataAnnotations;
using Orleans;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
[Alias("PCode.Application.Contracts.Dto.HeroDungeonCatalogItemDto")]
public class HeroDungeonCatalogItemDto
{
    /// <summary>
    /// Required rejects null and, by default, empty or whitespace-only text; StringLength sets a
    /// 200-character maximum and no minimum.
    /// </summary>
    [Required]
    [StringLength(200)]
    [Id(0)] public string ScriptKey { get; set; } = string.Empty;

    [Id(1)]
    [Required]
    [StringLength(200)]
    public string DisplayName { get; set; } = string.Empty;
    [Id(2)] [StringLength(2000)] public string? Description { get; set; }
    [Id(3)]
    [Required]
    [StringLength(100)]
    public string GroupKey { get; set; } = string.Empty;
    [Id(4)] public int SortOrder { get; set; }
    /// <summary>
    /// Field ids jump from 4 to 7 here; 5 and 6 appear on the derived roster type's own fields.
    /// </summary>
    [StringLength(300)]
    [Id(7)] public string? DisplayNameKey { get; set; }
    [Id(8)] [StringLength(300)] public string? DescriptionKey { get; set; }
    [Id(9)] [StringLength(200)] public string? Icon { get; set; }
    [Id(10)] [StringLength(100)] public string? PromptStageStyleKey { get; set; }
    [Id(11)] [StringLength(200)] public string? PromptStageStyleLabel { get; set; }
    [Id(12)] [StringLength(200)] public string? PromptArtStyle { get; set; }
    [Id(13)] [StringLength(100)] public string? PromptDisplayMode { get; set; }
    /// <summary>
    /// The nested summary carries no length attributes at this level.
    /// </summary>
    [Id(14)] public PromptImageSummaryDto? PromptImageSummary { get; set; }
}
