namespace CalsaBex.Application.Services;

/// <summary>
/// One locked gallery skill, keyed by its slug in <c>skills-base.lock.json</c>.
/// </summary>
public sealed record SkillBaseLockEntry(
    string Slug,
    string? Version,
    string Repository,
    string? SourceRef,
    string? SourcePath,
    string ContentHash,
    string? SkillId,
    string? InstallReference,
    DateTimeOffset InstalledAtUtc);
