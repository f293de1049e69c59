/*
 * Data shapes for agent templates at three depths: a manifest of template types, a per-type index
 * of template summaries with its language scope, and one template's detail, which extends the
 * summary with style, prompt, soul and source fields. Every member is a settable nullable property
 * except TotalCount, so unset values read as null.
 */
using System.Collections.Generic;

namespace CalsaBex.Web.Controllers;

public class AgentTemplateManifestResponseDto
{
    public string? Version { get; set; }
    /// <summary>
    /// Kept as a string, so no date parsing or format check happens here.
    /// </summary>
    public string? GeneratedAt { get; set; }
    public List<AgentTemplateManifestEntryDto>? Types { get; set; }
}

public class AgentTemplateManifestEntryDto
{
    public string? TemplateType { get; set; }
    public string? Title { get; set; }
    public string? Description { get; set; }
    public string? Path { get; set; }
    /// <summary>
    /// Nullable, so an absent count stays distinct from zero.
    /// </summary>
    public int? Count { get; set; }
}

public class AgentTemplateTypeIndexResponseDto
{
    public string? Version { get; set; }
    public string? GeneratedAt { get; set; }
    public string? TemplateType { get; set; }
    public string? Title { get; set; }
    public string? Description { get; set; }
    public AgentTemplateTagGroupsDto? AvailableTagGroups { get; set; }
    public List<AgentTemplateSummaryDto>? Templates { get; set; }
    public AgentTemplateLanguageScopeDto? LanguageScope { get; set; }
}

public class AgentTemplateLanguageScopeDto
{
    public string? Locale { get; set; }
    public List<string>? IncludedLanguages { get; set; }
    /// <summary>
    /// Not nullable: it reads 0 when nothing sets it.
    /// </summary>
    public int TotalCount { get; set; }
}

public class AgentTemplateSummaryDto
{
    public string? Id { get; set; }
    public string? TemplateType { get; set; }
    public string? Name { get; set; }
    public string? Summary { get; set; }
    public string? Path { get; set; }
    public List<string>? Tags { get; set; }
    public AgentTemplateTagGroupsDto? TagGroups { get; set; }
    public string? PreviewText { get; set; }
    public string? Language { get; set; }
    public List<string>? AvailableLanguages { get; set; }
}

public class AgentTemplateDetailResponseDto : AgentTemplateSummaryDto
{
    public string? StyleType { get; set; }
    public string? Prompt { get; set; }
    public string? Soul { get; set; }
    public string? SourceRepo { get; set; }
    public string? SourceUrl { get; set; }
}

/// <summary>
/// Splits tags into language, domain and role groups, used both for a template's own tags and for
/// the groups an index offers.
/// </summary>
public class AgentTemplateTagGroupsDto
{
    public List<string>? Languages { get; set; }
    public List<string>? Domains { get; set; }
    public List<string>? Roles { get; set; }
}
