namespace CalsaBex.Application.Services;

/// <summary>
/// Describes a built-in skill shipped with the Tallatia runtime.
/// </summary>
public sealed record BuiltInSkillCatalogItem(
    string Slug,
    string Name,
    string Path,
    string? Version,
    string? SourceType,
    string? Repository,
    string? Ref,
    string? SourcePath,
    string? ContentHash);
