/*
 * Builds three groups of path reference candidates (projects, vaults and recent proposal sessions)
 * and checks submitted references against stored entities before they are saved.
 * GetCandidatesAsync awaits each group builder in turn. A builder that throws logs a warning and
 * returns a group with an Error message and no candidates, so one failing source does not fail the
 * whole response. NormalizeAsync sends each reference by its Source to a per-source normalizer.
 * Each normalizer resolves the entity, requires the submitted physical path to match the canonical
 * one, and returns a fresh copy built by Clone. Any invalid entry throws BadHttpRequestException,
 * so one bad reference rejects the whole list.
 */
namespace CalsaBex.Web.Services;

using CalsaBex.Application.Contracts.Dto;
using CalsaBex.Application.Services;
using CalsaBex.DomainServices;
using CalsaBex.Models;
using System.Text.Json;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

/// <summary>
/// Builds project-owned path reference candidates and validates submitted path references before persistence.
/// </summary>
[AutoConstructor]
public partial class PathReferenceService : IPathReferenceService, Volo.Abp.DependencyInjection.ITransientDependency
{
    /// <summary>
    /// Applied after filtering and sorting, so only the 50 most recently active proposal sessions
    /// are offered.
    /// </summary>
    private const int ProposalSessionCandidateLimit = 50;
    private readonly IProjectRepository _projectRepository;
    private readonly ISessionRepository _sessionRepository;
    private readonly IVaultRegistryStore _vaultRegistryStore;
    private readonly IVaultLookup _vaultLookup;
    private readonly ILogger<PathReferenceService> _logger;

    /// <inheritdoc />
    public async Task<PathReferenceCandidatesResponseDto> GetCandidatesAsync(CancellationToken cancellationToken = default)
    {
        // The groups are built one after another, not concurrently, and always come back in the
        // order projects, vaults, proposal sessions. Each builder catches its own exceptions, so
        // the response always holds exactly three groups.
        return new PathReferenceCandidatesResponseDto
        {
            GeneratedAtUtc = DateTime.UtcNow,
            Groups = new List<PathReferenceCandidateGroupDto>
            {
                await BuildProjectsGroupAsync(cancellationToken),
                await BuildVaultsGroupAsync(cancellationToken),
                await BuildProposalSessionsGroupAsync(cancellationToken)
            }
        };
    }

    /// <inheritdoc />
    public async Task<IReadOnlyList<PathReferenceDto>> NormalizeAsync(
        Guid ownerProjectId,
        IReadOnlyList<PathReferenceDto>? pathReferences,
        CancellationToken cancellationToken = default)
    {
        // Null and empty input are treated the same and yield an empty result instead of an error.
        if (pathReferences == null || pathReferences.Count == 0)
        {
            return Array.Empty<PathReferenceDto>();
        }

        // The output keeps the input order with one entry per input; duplicate references are
        // neither merged nor rejected.
        var normalized = new List<PathReferenceDto>(pathReferences.Count);
        foreach (var reference in pathReferences)
        {
            // Source is matched after trimming and lower-casing, so " Vault " reaches the vault
            // normalizer. Clone then stores the canonical lower-case source string.
            normalized.Add(reference.Source.Trim().ToLowerInvariant() switch
            {
                "project" => await NormalizeProjectReferenceAsync(ownerProjectId, reference, cancellationToken),
                "vault" => await NormalizeVaultReferenceAsync(reference, cancellationToken),
                "proposal-session" => await NormalizeProposalSessionReferenceAsync(reference, cancellationToken),
                "custom" => NormalizeCustomReference(reference),
                _ => throw new BadHttpRequestException($"Unsupported path reference source '{reference.Source}'.")
            });
        }

        return normalized;
    }

    private async Task<PathReferenceCandidateGroupDto> BuildProjectsGroupAsync(CancellationToken cancellationToken)
    {
        try
        {
            var projects = await _projectRepository.GetListAsync();
            // Candidates are sorted by name, then by path, both case-insensitively. Id and
            // EntityId both carry the project GUID in hyphenated "D" form, which ResolveGuid can
            // parse back when the reference is submitted.
            return new PathReferenceCandidateGroupDto
            {
                Key = "projects",
                Label = "Projects",
                Candidates = projects
                    .OrderBy(project => project.Name, StringComparer.OrdinalIgnoreCase)
                    .ThenBy(project => project.Path, StringComparer.OrdinalIgnoreCase)
                    .Select(project => new PathReferenceCandidateDto
                    {
                        Id = project.Id.Value.ToString("D"),
                        Source = "project",
                        EntityId = project.Id.Value.ToString("D"),
                        ProjectId = project.Id.Value,
                        DisplayValue = project.Name,
                        PhysicalPath = project.Path,
                        Subtitle = project.Path,
                        Description = project.Description
                    })
                    .ToList()
            };
        }
        catch (Exception ex)
        {
            // The exception is logged, not rethrown, so the vault and proposal-session groups can
            // still be returned.
            _logger.LogWarning(ex, "Failed to build project path reference candidates");
            return CreateFailedGroup("projects", "Projects", "Failed to load projects.");
        }
    }

    private async Task<PathReferenceCandidateGroupDto> BuildVaultsGroupAsync(CancellationToken cancellationToken)
    {
        try
        {
            var vaults = await _vaultRegistryStore.ListAsync(cancellationToken);
            return new PathReferenceCandidateGroupDto
            {
                Key = "vaults",
                Label = "Vaults",
                Candidates = vaults
                    .OrderBy(vault => vault.Name, StringComparer.OrdinalIgnoreCase)
                    .ThenBy(vault => vault.PhysicalPath, StringComparer.OrdinalIgnoreCase)
                    .Select(vault => new PathReferenceCandidateDto
                    {
                        Id = vault.Id,
                        Source = "vault",
                        EntityId = vault.Id,
                        DisplayValue = vault.Name,
                        PhysicalPath = vault.PhysicalPath,
                        Subtitle = vault.PhysicalPath,
                        Metadata = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
                        {
                            ["type"] = vault.Type,
                            ["gitUrl"] = vault.GitUrl
                        }
                    })
                    .ToList()
            };
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Failed to build vault path reference candidates");
            return CreateFailedGroup("vaults", "Vaults", "Failed to load vaults.");
        }
    }

    private async Task<PathReferenceCandidateGroupDto> BuildProposalSessionsGroupAsync(CancellationToken cancellationToken)
    {
        try
        {
            var sessions = await _sessionRepository.GetListAsync();
            var projects = await _projectRepository.GetListAsync();
            // The map lets each session find its owner project's path without a query per session.
            // Duplicate project ids would make ToDictionary throw, which lands in the catch below
            // and fails only this group.
            var projectPaths = projects.ToDictionary(project => project.Id, project => project.Path);

            return new PathReferenceCandidateGroupDto
            {
                Key = "proposal-sessions",
                Label = "Proposal Sessions",
                Candidates = sessions
                    .Where(session => session.Type == SessionType.Proposal && !string.IsNullOrWhiteSpace(session.ProposalName))
                    .OrderByDescending(session => session.LastActiveAt ?? session.LastModificationTime ?? session.CreationTime)
                    .Take(ProposalSessionCandidateLimit)
                    .Select(session => new PathReferenceCandidateDto
                    {
                        Id = session.Id.Value,
                        Source = "proposal-session",
                        EntityId = session.Id.Value,
                        ProjectId = session.ProjectId.Value,
                        DisplayValue = session.ProposalName ?? session.Title,
                        PhysicalPath = BuildProposalSessionPath(session, projectPaths),
                        Subtitle = session.Title,
                        Description = session.Description,
                        Metadata = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
                        {
                            ["proposalName"] = session.ProposalName!,
                            ["status"] = session.Status.ToString()
                        }
                    })
                    .ToList()
            };
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Failed to build proposal session path reference candidates");
            return CreateFailedGroup("proposal-sessions", "Proposal Sessions", "Failed to load proposal sessions.");
        }
    }

    /// <summary>
    /// The failed group still has a non-null, empty Candidates list alongside its Error text.
    /// </summary>
    private static PathReferenceCandidateGroupDto CreateFailedGroup(string key, string label, string error)
    {
        return new PathReferenceCandidateGroupDto
        {
            Key = key,
            Label = label,
            Error = error,
            Candidates = new List<PathReferenceCandidateDto>()
        };
    }

    private async Task<PathReferenceDto> NormalizeProjectReferenceAsync(Guid ownerProjectId, PathReferenceDto reference, CancellationToken cancellationToken)
    {
        // A non-empty ProjectId wins; otherwise EntityId must parse to a non-empty GUID.
        var projectId = ResolveGuid(reference.EntityId, reference.ProjectId, "project path reference must include entityId or projectId.");
        // A project reference must point to a different project than the one that owns it.
        if (projectId == ownerProjectId)
        {
            throw new BadHttpRequestException("Project path references cannot point to the owner project.");
        }

        var project = await _projectRepository.GetByIdDirectAsync(ProjectId.New(projectId), cancellationToken)
            ?? throw new BadHttpRequestException($"Referenced project '{projectId}' does not exist.");
        // The submitted path must equal the stored project path after normalization, so a
        // reference cannot pair a valid id with another folder.
        EnsurePhysicalPathMatches(reference.PhysicalPath, project.Path, "project", projectId.ToString("D"));

        // Name, path and ids are taken from the stored project, not from the submission.
        return Clone(reference, "project", project.Name, project.Path, project.Id.Value.ToString("D"), project.Id.Value);
    }

    private async Task<PathReferenceDto> NormalizeVaultReferenceAsync(PathReferenceDto reference, CancellationToken cancellationToken)
    {
        // A vault is identified only by its trimmed EntityId. Any submitted ProjectId is dropped,
        // because Clone is given null.
        var vaultId = string.IsNullOrWhiteSpace(reference.EntityId)
            ? throw new BadHttpRequestException("Vault path reference must include entityId.")
            : reference.EntityId.Trim();
        var vault = await _vaultLookup.FindAsync(vaultId, cancellationToken)
            ?? throw new BadHttpRequestException($"Referenced vault '{vaultId}' does not exist.");
        EnsurePhysicalPathMatches(reference.PhysicalPath, vault.PhysicalPath, "vault", vaultId);

        return Clone(reference, "vault", vault.Name, vault.PhysicalPath, vault.Id, null);
    }

    private async Task<PathReferenceDto> NormalizeProposalSessionReferenceAsync(PathReferenceDto reference, CancellationToken cancellationToken)
    {
        var sessionId = string.IsNullOrWhiteSpace(reference.EntityId)
            ? throw new BadHttpRequestException("Proposal session path reference must include entityId.")
            : reference.EntityId.Trim();
        // These are the same conditions the candidate builder applies, minus the 50-item limit, so
        // an older proposal session still validates.
        var session = await _sessionRepository.FindAsync(SessionId.From(sessionId), cancellationToken: cancellationToken);
        if (session == null || session.Type != SessionType.Proposal || string.IsNullOrWhiteSpace(session.ProposalName))
        {
            throw new BadHttpRequestException($"Referenced proposal session '{sessionId}' is not available.");
        }

        var project = await _projectRepository.GetByIdDirectAsync(session.ProjectId, cancellationToken)
            ?? throw new BadHttpRequestException($"Referenced proposal session '{sessionId}' owner project is not available.");
        // The canonical path is rebuilt from the owner project exactly as it is for candidates, so
        // a path taken from the candidate list matches.
        var physicalPath = BuildProposalSessionPath(session, new Dictionary<ProjectId, string> { [project.Id] = project.Path });
        EnsurePhysicalPathMatches(reference.PhysicalPath, physicalPath, "proposal session", sessionId);

        return Clone(reference, "proposal-session", session.ProposalName!, physicalPath, session.Id.Value, session.ProjectId.Value);
    }

    private static PathReferenceDto NormalizeCustomReference(PathReferenceDto reference)
    {
        // Custom references are not tied to any entity; a non-blank path is the only requirement.
        if (string.IsNullOrWhiteSpace(reference.PhysicalPath))
        {
            throw new BadHttpRequestException("Custom path reference must include physicalPath.");
        }

        // DisplayValue defaults to the last path segment, so "/data/notes" becomes "notes". The
        // stored path is made absolute; a relative path is resolved against the process's current
        // directory.
        return Clone(
            reference,
            "custom",
            string.IsNullOrWhiteSpace(reference.DisplayValue) ? Path.GetFileName(reference.PhysicalPath.Trim()) : reference.DisplayValue.Trim(),
            Path.GetFullPath(reference.PhysicalPath.Trim()),
            null,
            null);
    }

    private static Guid ResolveGuid(string? entityId, Guid? projectId, string message)
    {
        // When both are present, ProjectId takes precedence and EntityId is ignored, even if the
        // two differ.
        if (projectId.HasValue && projectId.Value != Guid.Empty)
        {
            return projectId.Value;
        }

        if (!string.IsNullOrWhiteSpace(entityId) && Guid.TryParse(entityId, out var parsedEntityId) && parsedEntityId != Guid.Empty)
        {
            return parsedEntityId;
        }

        throw new BadHttpRequestException(message);
    }

    private static void EnsurePhysicalPathMatches(string? provided, string canonical, string source, string entityId)
    {
        // A blank submitted path always fails. Otherwise both paths are normalized and compared
        // ignoring case, so "C:\Repo\" matches "c:\repo".
        if (string.IsNullOrWhiteSpace(provided) ||
            !string.Equals(NormalizePathForComparison(provided), NormalizePathForComparison(canonical), StringComparison.OrdinalIgnoreCase))
        {
            throw new BadHttpRequestException($"Referenced {source} '{entityId}' path does not match its canonical physicalPath.");
        }
    }

    private static string NormalizePathForComparison(string path)
    {
        try
        {
            // GetFullPath resolves segments such as "a/../b". Trimming trailing separators makes
            // "/srv/app/" equal "/srv/app".
            return Path.GetFullPath(path.Trim()).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
        }
        catch
        {
            // This fallback is used when GetFullPath throws. It only unifies backslashes into
            // forward slashes and trims trailing slashes; it does not resolve relative segments.
            return path.Trim().Replace('\\', '/').TrimEnd('/');
        }
    }

    private static string BuildProposalSessionPath(Session session, IReadOnlyDictionary<ProjectId, string> projectPaths)
    {
        if (!string.IsNullOrWhiteSpace(session.ProposalName))
        {
            // Yields projectPath/openspec/changes/ProposalName; for example, project "/srv/app"
            // and proposal "add-auth" give "/srv/app/openspec/changes/add-auth". A missing project
            // path leaves the relative "openspec/changes/add-auth".
            return Path.Combine(projectPaths.TryGetValue(session.ProjectId, out var projectPath) ? projectPath : string.Empty, "openspec", "changes", session.ProposalName!);
        }

        return string.Empty;
    }

    private static PathReferenceDto Clone(
        PathReferenceDto reference,
        string source,
        string displayValue,
        string physicalPath,
        string? entityId,
        Guid? projectId)
    {
        // The caller's Id is kept, or a new GUID is generated when it is blank. Start and End are
        // copied unchanged. Metadata is round-tripped through JSON to produce a separate
        // dictionary with string values.
        return new PathReferenceDto
        {
            Id = string.IsNullOrWhiteSpace(reference.Id) ? Guid.NewGuid().ToString("D") : reference.Id,
            Source = source,
            DisplayValue = displayValue,
            PhysicalPath = physicalPath,
            Start = reference.Start,
            End = reference.End,
            EntityId = entityId,
            ProjectId = projectId,
            Metadata = reference.Metadata == null
                ? null
                : JsonSerializer.Deserialize<Dictionary<string, string>>(JsonSerializer.Serialize(reference.Metadata))
        };
    }
}
