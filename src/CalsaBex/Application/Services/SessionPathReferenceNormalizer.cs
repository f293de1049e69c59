/*
 * Validates the path references on a session request and rewrites each one into canonical form,
 * choosing the handling by its source. Project, vault and proposal-session references are looked
 * up through the injected repositories. The caller's physicalPath must match the entity's
 * canonical path, and a new DTO is then built from the stored name, path and ids. Custom
 * references are only made absolute. Invalid input raises SessionCreationRequestException, which
 * the request-facing entry point turns into a 400 error.
 */
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.DomainServices;
using CalsaBex.Models;
using Microsoft.AspNetCore.Http;

namespace CalsaBex.Application.Services;

public sealed class SessionPathReferenceNormalizer
{
    private readonly IProjectRepository _projectRepository;
    private readonly IVaultLookup _vaultLookup;
    private readonly ISessionRepository _sessionRepository;

    public SessionPathReferenceNormalizer(
        IProjectRepository projectRepository,
        IVaultLookup vaultLookup,
        ISessionRepository sessionRepository)
    {
        _projectRepository = projectRepository;
        _vaultLookup = vaultLookup;
        _sessionRepository = sessionRepository;
    }

    public async Task<IReadOnlyList<PathReferenceDto>> NormalizeAsync(
        Guid ownerProjectId,
        IReadOnlyList<PathReferenceDto>? pathReferences,
        CancellationToken cancellationToken = default)
    {
        // Null or empty input returns an empty array instead of throwing, so callers can pass an
        // absent list straight through.
        if (pathReferences is null || pathReferences.Count == 0)
        {
            return Array.Empty<PathReferenceDto>();
        }

        var normalized = new List<PathReferenceDto>(pathReferences.Count);
        // References are awaited one at a time in input order, so the output lines up with the
        // input. The first invalid reference aborts the whole call and no partial list is
        // returned.
        foreach (var reference in pathReferences)
        {
            // Surrounding whitespace and letter case are ignored when choosing a branch, so "
            // Vault " takes the vault branch. The untrimmed value appears only in the error
            // message.
            normalized.Add(reference.Source.Trim().ToLowerInvariant() switch
            {
                "project" => await NormalizeProjectPathReferenceAsync(ownerProjectId, reference, cancellationToken),
                "vault" => await NormalizeVaultPathReferenceAsync(reference, cancellationToken),
                "proposal-session" => await NormalizeProposalSessionPathReferenceAsync(reference, cancellationToken),
                "custom" => NormalizeCustomPathReference(reference),
                _ => throw new SessionCreationRequestException(
                    $"Unsupported path reference source '{reference.Source}'."),
            });
        }

        return normalized;
    }

    /// <summary>
    /// Entry point for HTTP callers: the validation behaves as in NormalizeAsync, but its failures
    /// surface as bad requests.
    /// </summary>
    public async Task<IReadOnlyList<PathReferenceDto>> NormalizeForRequestAsync(
        Guid ownerProjectId,
        IReadOnlyList<PathReferenceDto>? pathReferences,
        CancellationToken cancellationToken = default)
    {
        try
        {
            return await NormalizeAsync(ownerProjectId, pathReferences, cancellationToken);
        }
        catch (SessionCreationRequestException exception)
        {
            // Only the message is carried over, and it becomes a 400 response. Exceptions of any
            // other type, such as repository failures, propagate unchanged.
            throw new BadHttpRequestException(exception.Message, StatusCodes.Status400BadRequest);
        }
    }

    private async Task<PathReferenceDto> NormalizeProjectPathReferenceAsync(
        Guid ownerProjectId,
        PathReferenceDto reference,
        CancellationToken cancellationToken)
    {
        var projectId = ResolveProjectPathReferenceId(reference);
        // A reference to the session's own project is rejected before any lookup.
        if (projectId == ownerProjectId)
        {
            throw new SessionCreationRequestException("Project path references cannot point to the owner project.");
        }

        var project = await _projectRepository.GetByIdDirectAsync(ProjectId.New(projectId), cancellationToken);
        if (project is null)
        {
            throw new SessionCreationRequestException($"Referenced project '{projectId}' does not exist.");
        }

        // The error message quotes the resolved Guid in "D" format, even when it came from
        // projectId rather than entityId.
        EnsurePathReferencePhysicalPathMatches(reference.PhysicalPath, project.Path, "project", projectId.ToString("D"));
        return ClonePathReference(
            reference,
            "project",
            project.Name,
            project.Path,
            project.Id.Value.ToString("D"),
            project.Id.Value);
    }

    private async Task<PathReferenceDto> NormalizeVaultPathReferenceAsync(
        PathReferenceDto reference,
        CancellationToken cancellationToken)
    {
        // An entityId that is blank or only whitespace is rejected. Otherwise it is trimmed, and
        // the trimmed value is used for both the lookup and the error messages.
        var vaultId = string.IsNullOrWhiteSpace(reference.EntityId)
            ? throw new SessionCreationRequestException("Vault path reference must include entityId.")
            : reference.EntityId.Trim();

        var vault = await _vaultLookup.FindAsync(vaultId, cancellationToken)
            ?? throw new SessionCreationRequestException($"Referenced vault '{vaultId}' does not exist.");

        EnsurePathReferencePhysicalPathMatches(reference.PhysicalPath, vault.PhysicalPath, "vault", vaultId);
        return ClonePathReference(
            reference,
            "vault",
            vault.Name,
            vault.PhysicalPath,
            vault.Id,
            projectId: null);
    }

    private async Task<PathReferenceDto> NormalizeProposalSessionPathReferenceAsync(
        PathReferenceDto reference,
        CancellationToken cancellationToken)
    {
        var sessionId = string.IsNullOrWhiteSpace(reference.EntityId)
            ? throw new SessionCreationRequestException("Proposal session path reference must include entityId.")
            : reference.EntityId.Trim();

        var session = await _sessionRepository.FindAsync(SessionId.From(sessionId), false, cancellationToken);
        // A missing session, a session of another type and a proposal with a blank name are all
        // reported the same way. The name is required because it supplies both the display value
        // and the last path segment.
        if (session is null || session.Type != SessionType.Proposal || string.IsNullOrWhiteSpace(session.ProposalName))
        {
            throw new SessionCreationRequestException($"Referenced proposal session '{sessionId}' is not available.");
        }

        var project = await _projectRepository.GetByIdDirectAsync(session.ProjectId, cancellationToken);
        if (project is null)
        {
            throw new SessionCreationRequestException($"Referenced proposal session '{sessionId}' owner project is not available.");
        }

        // For example, project path /repos/app and proposal add-login give
        // /repos/app/openspec/changes/add-login on Unix.
        var canonicalPath = BuildProposalSessionPathReferencePath(project.Path, session.ProposalName);
        EnsurePathReferencePhysicalPathMatches(reference.PhysicalPath, canonicalPath, "proposal session", sessionId);
        return ClonePathReference(
            reference,
            "proposal-session",
            session.ProposalName,
            canonicalPath,
            session.Id.Value,
            session.ProjectId.Value);
    }

    private static PathReferenceDto NormalizeCustomPathReference(PathReferenceDto reference)
    {
        if (string.IsNullOrWhiteSpace(reference.PhysicalPath))
        {
            throw new SessionCreationRequestException("Custom path reference must include physicalPath.");
        }

        // No entity check is done here. A relative path is resolved against the process's current
        // directory. The display value falls back to the last segment, so /data/notes is shown as
        // "notes".
        var canonicalPath = Path.GetFullPath(reference.PhysicalPath.Trim());
        return ClonePathReference(
            reference,
            "custom",
            string.IsNullOrWhiteSpace(reference.DisplayValue) ? Path.GetFileName(canonicalPath) : reference.DisplayValue.Trim(),
            canonicalPath,
            entityId: null,
            projectId: null);
    }

    private static Guid ResolveProjectPathReferenceId(PathReferenceDto reference)
    {
        // An explicit projectId wins over entityId. Guid.Empty counts as absent, so the code falls
        // back to entityId.
        if (reference.ProjectId is { } projectId && projectId != Guid.Empty)
        {
            return projectId;
        }

        // An entityId that is not a Guid, or that parses to Guid.Empty, falls through to the
        // error.
        if (!string.IsNullOrWhiteSpace(reference.EntityId) && Guid.TryParse(reference.EntityId, out var parsedId) && parsedId != Guid.Empty)
        {
            return parsedId;
        }

        throw new SessionCreationRequestException("Project path reference must include entityId or projectId.");
    }

    private static void EnsurePathReferencePhysicalPathMatches(string? provided, string canonical, string source, string entityId)
    {
        // A missing provided path always counts as a mismatch. Both sides are normalized and
        // compared ignoring case, so "/a/B/" matches "/a/b".
        if (string.IsNullOrWhiteSpace(provided) ||
            !string.Equals(
                NormalizePathReferencePathForComparison(provided),
                NormalizePathReferencePathForComparison(canonical),
                StringComparison.OrdinalIgnoreCase))
        {
            throw new SessionCreationRequestException($"Referenced {source} '{entityId}' path does not match its canonical physicalPath.");
        }
    }

    private static string NormalizePathReferencePathForComparison(string path)
    {
        try
        {
            // Trailing separators are stripped so that "C:\x\" and "C:\x" compare equal.
            return Path.GetFullPath(path.Trim())
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
        }
        catch
        {
            // This is the fallback used when GetFullPath throws. It trims the path, turns
            // backslashes into slashes and drops trailing slashes, so comparison still works on
            // paths that cannot be resolved.
            return path.Trim().Replace('\\', '/').TrimEnd('/');
        }
    }

    private static string BuildProposalSessionPathReferencePath(string projectPath, string proposalName)
    {
        return Path.Combine(projectPath, "openspec", "changes", proposalName);
    }

    private static PathReferenceDto ClonePathReference(
        PathReferenceDto reference,
        string source,
        string displayValue,
        string physicalPath,
        string? entityId,
        Guid? projectId)
    {
        // The caller's Id is kept, or a new Guid is generated when it is blank. Start and End are
        // copied unchanged. Metadata is copied into a new case-insensitive dictionary, so keys
        // that differ only in case make the Dictionary constructor throw ArgumentException.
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
            Metadata = reference.Metadata is null
                ? null
                : new Dictionary<string, string>(reference.Metadata, StringComparer.OrdinalIgnoreCase),
        };
    }
}
