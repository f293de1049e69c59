/*
 * Builds and parses identifiers for two per-project vaults, data and prompts, and turns a project
 * into list items or registry entries that point at folders inside the project directory. An
 * identifier is the prefix, the project GUID in "D" format, a hyphen and the kind; TryParseId
 * reverses CreateId, and the resolver uses the parsed GUID to load the project from the
 * repository. ResolveLocation picks the physical folder and classifies it as ready, missing or
 * outside the project. Listing reports the last two states as diagnostics, while TryResolveAsync
 * drops only outside paths.
 */
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.DomainServices;
using CalsaBex.Models;

namespace CalsaBex.Application.Services;

/// <summary>
/// Well-known project-scoped vault kinds.
/// </summary>
public static class ProjectScopedVaultConstants
{
    /// <summary>
    /// Project-scoped vault registry type.
    /// </summary>
    public const string ProjectScopedVaultType = "project-scoped";

    /// <summary>
    /// Project-scoped vault scope token.
    /// </summary>
    public const string ProjectScope = "project";

    /// <summary>
    /// Project data vault kind.
    /// </summary>
    public const string DataKind = "data";

    /// <summary>
    /// Project prompts vault kind.
    /// </summary>
    public const string PromptsKind = "prompts";

    /// <summary>
    /// Project data vault name.
    /// </summary>
    public const string DataVaultName = "Project Data";

    /// <summary>
    /// Project prompts vault name.
    /// </summary>
    public const string PromptsVaultName = "Project Prompts";

    /// <summary>
    /// Project vault identifier prefix.
    /// </summary>
    public const string IdPrefix = "project-";

    /// <summary>
    /// The data vault is this folder itself, and the prompts vault is the nested folder below it,
    /// as GetFolderSegments shows.
    /// </summary>
    private const string DataFolderName = ".tallatia";
    private const string PromptsFolderName = "prompts";
    /// <summary>
    /// The length of a "D" formatted GUID, 32 hex digits plus four hyphens; TryParseId uses it to
    /// split the suffix into GUID and kind.
    /// </summary>
    private const int GuidLength = 36;
    /// <summary>
    /// The order here sets the order of items returned by ListForProjectAsync.
    /// </summary>
    private static readonly string[] Kinds = [DataKind, PromptsKind];

    /// <summary>
    /// Gets well-known project vault kinds.
    /// </summary>
    /// <returns>Known project vault kinds.</returns>
    public static IReadOnlyList<string> GetKinds() => Kinds;

    /// <summary>
    /// Checks whether the registry type is project scoped.
    /// </summary>
    /// <param name="type">Registry type.</param>
    /// <returns><c>true</c> when the type is project scoped.</returns>
    public static bool IsProjectScopedType(string? type) =>
        string.Equals(type?.Trim(), ProjectScopedVaultType, StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Creates a project-scoped vault identifier.
    /// </summary>
    /// <param name="projectId">Project identifier.</param>
    /// <param name="kind">Vault kind.</param>
    /// <returns>Stable DTO vault identifier.</returns>
    public static string CreateId(Guid projectId, string kind)
    {
        // The check is ordinal, so "Data" throws here even though TryParseId accepts it;
        // TryParseId hands back the lowercase kind, so a parsed kind can always be fed back in.
        ValidateKind(kind);
        // For example, project 0f8fad5b-d9cb-469f-a165-70867728950e with kind "prompts" gives
        // "project-0f8fad5b-d9cb-469f-a165-70867728950e-prompts", with the GUID in lowercase.
        return $"{IdPrefix}{projectId:D}-{kind}";
    }

    /// <summary>
    /// Gets the display name for a project vault kind.
    /// </summary>
    /// <param name="kind">Vault kind.</param>
    /// <returns>Display name.</returns>
    public static string GetDisplayName(string kind) => kind switch
    {
        DataKind => DataVaultName,
        PromptsKind => PromptsVaultName,
        _ => throw new ArgumentOutOfRangeException(nameof(kind), kind, "Unknown project vault kind.")
    };

    /// <summary>
    /// Gets protected relative path segments for a project vault kind.
    /// </summary>
    /// <param name="kind">Vault kind.</param>
    /// <returns>Project-relative path segments.</returns>
    public static IReadOnlyList<string> GetFolderSegments(string kind) => kind switch
    {
        DataKind => [DataFolderName],
        PromptsKind => [DataFolderName, PromptsFolderName],
        _ => throw new ArgumentOutOfRangeException(nameof(kind), kind, "Unknown project vault kind.")
    };

    /// <summary>
    /// Checks whether an identifier belongs to a project-scoped vault.
    /// </summary>
    /// <param name="id">Vault identifier.</param>
    /// <returns><c>true</c> when the identifier uses the project-scoped shape.</returns>
    public static bool IsProjectScopedVaultId(string? id) =>
        TryParseId(id, out _, out _);

    /// <summary>
    /// Parses a project-scoped vault identifier.
    /// </summary>
    /// <param name="id">Vault identifier.</param>
    /// <param name="projectId">Parsed project identifier.</param>
    /// <param name="kind">Parsed vault kind.</param>
    /// <returns><c>true</c> when the identifier is valid.</returns>
    public static bool TryParseId(string? id, out Guid projectId, out string kind)
    {
        // The outputs are set first, so every false return leaves Guid.Empty and an empty kind.
        projectId = Guid.Empty;
        kind = string.Empty;
        var value = id?.Trim() ?? string.Empty;
        if (!value.StartsWith(IdPrefix, StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }

        var suffix = value[IdPrefix.Length..];
        // The suffix needs 36 GUID characters, a hyphen at index 36 and at least one kind
        // character; "<=" rejects a suffix that ends at the hyphen, while "<guid>-data" has length
        // 41 and passes.
        if (suffix.Length <= GuidLength + 1 || suffix[GuidLength] != '-')
        {
            return false;
        }

        // Exact "D" parsing accepts only the hyphenated 36-character form, so braced or
        // unhyphenated GUIDs fail.
        if (!Guid.TryParseExact(suffix[..GuidLength], "D", out var parsedProjectId))
        {
            return false;
        }

        var parsedKind = suffix[(GuidLength + 1)..];
        // The match is case-insensitive but returns the known spelling, so "PROMPTS" gives
        // "prompts"; any trailing text such as "data-x" matches nothing.
        var matchedKind = Kinds.FirstOrDefault(known => string.Equals(known, parsedKind, StringComparison.OrdinalIgnoreCase));
        if (matchedKind is null)
        {
            return false;
        }

        projectId = parsedProjectId;
        kind = matchedKind;
        return true;
    }

    private static void ValidateKind(string kind)
    {
        if (!Kinds.Contains(kind, StringComparer.Ordinal))
        {
            throw new ArgumentOutOfRangeException(nameof(kind), kind, "Unknown project vault kind.");
        }
    }
}

/// <summary>
/// Resolves project-scoped vault entries from projects.
/// </summary>
public sealed class ProjectScopedVaultResolver : IProjectScopedVaultResolver
{
    private const string DirectoryMissingCode = "project-vault-directory-missing";
    private const string OutsideProjectCode = "project-vault-outside-project";

    private readonly IProjectRepository _projectRepository;

    /// <summary>
    /// Initializes the resolver.
    /// </summary>
    /// <param name="projectRepository">Project repository.</param>
    public ProjectScopedVaultResolver(IProjectRepository projectRepository)
    {
        _projectRepository = projectRepository;
    }

    /// <inheritdoc />
    public async Task<VaultListResponseDto?> ListForProjectAsync(
        Guid projectId,
        CancellationToken cancellationToken = default)
    {
        // A missing project yields null rather than an empty list; a found project always gets one
        // item per kind.
        var project = await FindProjectAsync(projectId, cancellationToken);
        if (project is null)
        {
            return null;
        }

        return new VaultListResponseDto
        {
            GeneratedAtUtc = DateTime.UtcNow,
            Items = ProjectScopedVaultConstants.GetKinds()
                .Select(kind => CreateItem(project, kind))
                .ToList()
        };
    }

    /// <inheritdoc />
    public async Task<VaultRegistryEntry?> TryResolveAsync(
        string vaultId,
        CancellationToken cancellationToken = default)
    {
        // A malformed identifier, an unknown project and a path outside the project all return
        // null, so the caller cannot tell them apart.
        if (!ProjectScopedVaultConstants.TryParseId(vaultId, out var projectId, out var kind))
        {
            return null;
        }

        var project = await FindProjectAsync(projectId, cancellationToken);
        if (project is null)
        {
            return null;
        }

        // Only Outside is rejected; a Missing folder still resolves, because the directory need
        // not exist yet.
        var location = ResolveLocation(project.Path, kind);
        if (location.State == ProjectVaultLocationState.Outside)
        {
            return null;
        }

        var timestamp = ToUtcOffset(project.CreationTime);
        // The identifier is rebuilt from parsed parts, so an input with mixed case or surrounding
        // spaces comes back in canonical lowercase form.
        return new VaultRegistryEntry(
            ProjectScopedVaultConstants.CreateId(project.Id.Value, kind),
            ProjectScopedVaultConstants.GetDisplayName(kind),
            ProjectScopedVaultConstants.ProjectScopedVaultType,
            location.PhysicalPath,
            CreatedAtUtc: timestamp,
            UpdatedAtUtc: timestamp);
    }

    private async Task<Project?> FindProjectAsync(Guid projectId, CancellationToken cancellationToken)
    {
        return await _projectRepository.GetByIdDirectAsync(ProjectId.From(projectId), cancellationToken);
    }

    private static VaultItemDto CreateItem(Project project, string kind)
    {
        // Unlike TryResolveAsync, an outside location is still listed, carrying an error
        // diagnostic instead of being dropped.
        var location = ResolveLocation(project.Path, kind);
        var timestamp = ToUtcOffset(project.CreationTime);

        return new VaultItemDto
        {
            Id = ProjectScopedVaultConstants.CreateId(project.Id.Value, kind),
            Name = ProjectScopedVaultConstants.GetDisplayName(kind),
            Type = ProjectScopedVaultConstants.ProjectScopedVaultType,
            PhysicalPath = location.PhysicalPath,
            CreatedAtUtc = timestamp,
            UpdatedAtUtc = timestamp,
            BootstrapDiagnostics = CreateDiagnostics(location, kind),
            Scope = ProjectScopedVaultConstants.ProjectScope,
            ProjectId = project.Id.Value
        };
    }

    private static ProjectVaultLocation ResolveLocation(string projectPath, string kind)
    {
        var segments = ProjectScopedVaultConstants.GetFolderSegments(kind);
        // Computed before the try so both catch branches can report a path; segments are joined
        // with the platform separator, e.g. "/work/app" with prompts gives
        // "/work/app/.tallatia/prompts".
        var fallbackPath = Path.Combine(
            Path.GetFullPath(projectPath),
            string.Join(Path.DirectorySeparatorChar, segments));

        try
        {
            // Any not-found exception from these two calls is caught below as Missing, and an
            // ArgumentException as Outside; if they succeed, the state depends only on whether the
            // directory exists.
            var root = ProjectTextFilePaths.ResolveRoot(projectPath);
            var physicalPath = ProjectTextFilePaths.ResolveInsideRoot(root, segments);
            return new ProjectVaultLocation(
                physicalPath,
                Directory.Exists(physicalPath)
                    ? ProjectVaultLocationState.Ready
                    : ProjectVaultLocationState.Missing);
        }
        catch (Exception ex) when (ex is DirectoryNotFoundException or FileNotFoundException)
        {
            // The fallback path is returned because the resolved path was never produced.
            return new ProjectVaultLocation(fallbackPath, ProjectVaultLocationState.Missing);
        }
        catch (ArgumentException)
        {
            // Outside makes TryResolveAsync return null and CreateDiagnostics emit the error
            // entry.
            return new ProjectVaultLocation(fallbackPath, ProjectVaultLocationState.Outside);
        }
    }

    private static List<VaultBootstrapDiagnosticDto> CreateDiagnostics(
        ProjectVaultLocation location,
        string kind)
    {
        // Always joined with '/', independent of the platform, e.g. ".tallatia/prompts" for the
        // prompts kind.
        var relativePath = string.Join('/', ProjectScopedVaultConstants.GetFolderSegments(kind));

        // A Ready location matches the discard arm and gets an empty diagnostics list.
        return location.State switch
        {
            ProjectVaultLocationState.Missing =>
            [
                new VaultBootstrapDiagnosticDto
                {
                    // Info severity, because a missing folder does not block the vault.
                    Severity = "info",
                    Code = DirectoryMissingCode,
                    Message = "The directory does not exist yet. It is not created until a file is written there.",
                    RelativePath = relativePath
                }
            ],
            ProjectVaultLocationState.Outside =>
            [
                new VaultBootstrapDiagnosticDto
                {
                    // Error severity, because the resolver refuses this location.
                    Severity = "error",
                    Code = OutsideProjectCode,
                    Message = "The vault path leads outside the project folder and is unavailable.",
                    RelativePath = relativePath
                }
            ],
            _ => []
        };
    }

    private static DateTimeOffset ToUtcOffset(DateTime value)
    {
        // SpecifyKind relabels the value without converting it, so a local time keeps its clock
        // digits and is treated as UTC with a zero offset.
        return new DateTimeOffset(DateTime.SpecifyKind(value, DateTimeKind.Utc));
    }

    /// <summary>
    /// Pairs the chosen path with its state so that both callers read one result.
    /// </summary>
    private sealed record ProjectVaultLocation(
        string PhysicalPath,
        ProjectVaultLocationState State);

    /// <summary>
    /// Ready means the directory exists, Missing means it does not exist or was not found, and
    /// Outside means resolution threw an ArgumentException.
    /// </summary>
    private enum ProjectVaultLocationState
    {
        Ready,
        Missing,
        Outside
    }
}
