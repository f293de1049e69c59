namespace CalsaBex.Application.Services;

/// <summary>
/// One registered vault: a named folder of a type (folder, obsidian, code-ref ...) on disk,
/// optionally cloned from a git URL.
/// </summary>
public sealed record VaultRegistryEntry(
    string Id,
    string Name,
    string Type,
    string PhysicalPath,
    string? GitUrl = null,
    DateTimeOffset CreatedAtUtc = default,
    DateTimeOffset UpdatedAtUtc = default);
