/*
 * Scenario definition shared through Orleans; the Alias and each [Id(n)] fix its wire identity, so
 * renumbering breaks reading of already serialized data. Ids 5 and 6 are absent here and appear on
 * HeroScenarioRosterDto, which extends this class. ScriptKey, DisplayName and GroupKey are
 * [Required], so their empty defaults fail validation.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Orleans;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
[Alias("PCode.Application.Contracts.Dto.HeroScenarioCatalogItemDto")]
public class HeroScenarioCatalogItemDto
{
    [Id(0), Required, StringLength(200)]
    public string ScriptKey { get; set; } = string.Empty;

    [Id(1), Required, StringLength(200)]
    public string DisplayName { get; set; } = string.Empty;

    [StringLength(2000)]
    [Id(2)]
    public string Description { get; set; }

    [Id(3), Required, StringLength(100)]
    public string GroupKey { get; set; } = string.Empty;

    [Id(4)]
    public int SortOrder { get; set; }

    [Id(7), StringLength(300)]
    public string DisplayNameKey { get; set; }

    [Id(8), StringLength(300)]
    public string DescriptionKey { get; set; }

    [Id(9), StringLength(200)]
    public string Icon { get; set; }

    [Id(10), StringLength(100)]
    public string PromptStageStyleKey { get; set; }

    [Id(11), StringLength(200)]
    public string PromptStageStyleLabel { get; set; }

    [Id(12), StringLength(200)]
    public string PromptArtStyle { get; set; }

    [Id(13), StringLength(100)]
    public string PromptDisplayMode { get; set; }

    [Id(14)]
    public PromptImageSummaryDto PromptImageSummary { get; set; }

    /// <summary>
    /// RangeAttribute lets null pass, so the slot is either unset or an integer from 1 to 10; a
    /// value of 0 or 11 fails validation.
    /// </summary>
    [Id(15), Range(1, 10)]
    public int? SceneBackgroundImageSlot { get; set; }

    /// <summary>
    /// DisplayNames and Descriptions compare keys case-insensitively, so "en" and "EN" address one
    /// entry.
    /// </summary>
    [Id(16)]
    public Dictionary<string, string> DisplayNames { get; set; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

    [Id(17)]
    public Dictionary<string, string> Descriptions { get; set; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
}
