using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace CalsaBex.Application.Contracts.Dto;

/// <summary>
/// Request model for creating a new hero-model definition.
/// </summary>
public class CreateHeroModelDto
{
    /// <summary>
    /// Optional caller-supplied immutable backend key. When omitted, the service generates a stable key.
    /// </summary>
    [StringLength(200)]
    public string? Id { get; set; }

    /// <summary>
    /// The AgentCli definition id this hero model launches.
    /// </summary>
    [Required]
    [StringLength(200)]
    public string AgentCliId { get; set; } = string.Empty;

    /// <summary>
    /// Human-facing display name shown in assignment and role editors.
    /// </summary>
    [Required]
    [StringLength(200)]
    public string Name { get; set; } = string.Empty;

    /// <summary>
    /// Optional semantic family such as Flash/Pro/Balanced/High.
    /// </summary>
    [StringLength(100)]
    public string? Family { get; set; }

    /// <summary>
    /// Defaults-only launch parameters. Values are copied during assignment and never become live bindings.
    /// </summary>
    public Dictionary<string, string> DefaultParameters { get; set; } = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Optional field constraints for AgentCli launch fields.
    /// </summary>
    public List<HeroModelFieldConstraintDto> FieldConstraints { get; set; } = new();

    /// <summary>
    /// Optional short summary shown in catalog and picker surfaces.
    /// </summary>
    [StringLength(1000)]
    public string? Summary { get; set; }

    /// <summary>
    /// Optional semantic icon key used when no custom image exists.
    /// </summary>
    [StringLength(200)]
    public string? Icon { get; set; }

    /// <summary>
    /// Optional source label such as Anthropic or Local.
    /// </summary>
    [StringLength(200)]
    public string? SourceLabel { get; set; }

    /// <summary>
    /// Optional stable sort order. Lower values sort first.
    /// </summary>
    public int? SortOrder { get; set; }
}
