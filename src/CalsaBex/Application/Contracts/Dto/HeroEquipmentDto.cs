/*
 * Describes one piece of hero equipment with its ID, name, family, icon, field constraints,
 * free-form parameters and source data; EquipmentId and Name are [Required], so their empty
 * defaults fail validation until set.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace CalsaBex.Application.Contracts.Dto;

public class HeroEquipmentDto
{
    [Required]
    [StringLength(200)]
    public string EquipmentId { get; set; } = string.Empty;

    [Required]
    [StringLength(200)]
    public string Name { get; set; } = string.Empty;

    [StringLength(1000)]
    public string Summary { get; set; }

    [StringLength(100)]
    public string Family { get; set; }

    [StringLength(200)]
    public string Icon { get; set; }

    public List<HeroModelFieldConstraintDto> FieldConstraints { get; set; } = new();

    /// <summary>
    /// Parameters uses the default case-sensitive key comparison, unlike
    /// HeroModelSettingDto.DefaultParameters.
    /// </summary>
    public Dictionary<string, string> Parameters { get; set; } = new();

    [StringLength(200)]
    public string ParentAgentCliId { get; set; }

    [StringLength(200)]
    public string Source { get; set; }

    [StringLength(200)]
    public string SourceTemplateId { get; set; }

    public bool? IsReadOnly { get; set; }
}
