/*
 * Describes one model option under an agent CLI, with catalog source, compatible families, default
 * parameters, field constraints and ordering hints; a fresh instance is read-only, with Source
 * "system-default" and an empty SourceTemplateId.
 */
using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.Dto;

public class HeroModelSettingDto
{
    public string Id { get; set; } = string.Empty;

    public string Name { get; set; } = string.Empty;

    public string Family { get; set; } = string.Empty;

    public string AgentCliId { get; set; } = string.Empty;

    public string AgentCliFamily { get; set; } = string.Empty;

    public string Summary { get; set; }

    public string SourceLabel { get; set; } = string.Empty;

    /// <summary>
    /// Starts true, so an entry stays read-only unless whoever creates it clears the flag.
    /// </summary>
    public bool IsReadOnly { get; set; } = true;

    public string Source { get; set; } = "system-default";

    public string SourceTemplateId { get; set; } = string.Empty;

    public List<string> CompatiblePrimaryFamilies { get; set; } = new();

    public string Icon { get; set; }

    /// <summary>
    /// Keys compare case-insensitively, so "Temperature" and "temperature" name the same default
    /// parameter; a dictionary assigned through the setter brings its own comparer instead.
    /// </summary>
    public Dictionary<string, string> DefaultParameters { get; set; } = new Dictionary<string, string>(System.StringComparer.OrdinalIgnoreCase);

    public List<HeroModelFieldConstraintDto> FieldConstraints { get; set; } = new();

    public int SortOrder { get; set; }

    public string PreferenceGroup { get; set; }

    public int? PreferenceRank { get; set; }

    public bool IsEditable { get; set; }

    public MagpieModelCatalogEntryDto MagpieCapabilities { get; set; }
}
