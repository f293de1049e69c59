/*
 * Data shapes for character templates: a manifest with its available tag groups and template
 * summaries, and a detail type that adds soul and trait template ids and source fields to a
 * summary.
 */
using System.Collections.Generic;

namespace CalsaBex.Web.Controllers;

public class CharacterTemplateManifestResponseDto
{
    public string? Version { get; set; }
    public string? GeneratedAt { get; set; }
    public string? Title { get; set; }
    public string? Description { get; set; }
    public CharacterTemplateTagGroupsDto? AvailableTagGroups { get; set; }
    public List<CharacterTemplateSummaryDto>? Templates { get; set; }
}

public class CharacterTemplateSummaryDto
{
    public string? Id { get; set; }
    public string? Name { get; set; }
    public string? Summary { get; set; }
    public string? Path { get; set; }
    public string? TemplateVersion { get; set; }
    public string? TemplateMode { get; set; }
    public List<string>? ApplyScope { get; set; }
    public List<string>? Tags { get; set; }
    public CharacterTemplateTagGroupsDto? TagGroups { get; set; }
    public List<string>? Scenes { get; set; }
    /// <summary>
    /// A summary can bind to several dungeon scripts, each described by one binding entry.
    /// </summary>
    public List<CharacterTemplateDungeonBindingDto>? DungeonBindings { get; set; }
}

public class CharacterTemplateDetailResponseDto : CharacterTemplateSummaryDto
{
    public List<string>? SoulTemplateIds { get; set; }
    public List<string>? TraitTemplateIds { get; set; }
    public string? SourceRepo { get; set; }
    public string? SourceUrl { get; set; }
}

public class CharacterTemplateDungeonBindingDto
{
    public string? ScriptKey { get; set; }
    public List<string>? MatchedTags { get; set; }
    public List<string>? MatchedTagGroups { get; set; }
    /// <summary>
    /// Nullable, so an unset priority stays distinct from zero.
    /// </summary>
    public int? Priority { get; set; }
}

/// <summary>
/// Same members as AgentTemplateTagGroupsDto but a separate type, so a value of one cannot be
/// assigned to the other.
/// </summary>
public class CharacterTemplateTagGroupsDto
{
    public List<string>? Languages { get; set; }
    public List<string>? Domains { get; set; }
    public List<string>? Roles { get; set; }
}
