/*
 * Helpers for creating a session: they build the create command and response DTO, edit session
 * metadata JSON, rewrite draft image links in message content, and validate the target projects a
 * session may reference. Invalid input is reported by throwing SessionCreationRequestException
 * with a message naming the offending request field, such as
 * targetProjects[1].repositories[0].path. Target-project validation loads each project through
 * IProjectRepository and, when repositories are selected, checks them against the project's
 * MonoSpecs sub-repository catalog. The only shared state is the static compiled image-link regex.
 * Session creation itself is forwarded to the session manager grain of the command's project.
 */
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Orleans;
using CalsaBex.Application.DTOs;
using CalsaBex.ClaudeHelper.Services;
using CalsaBex.DomainServices;
using CalsaBex.Models;
using CalsaBex.Orleans;

namespace CalsaBex.Application.Services;

public static class SessionCreationSupport
{
    /// <summary>
    /// The ownerId group stops at a slash, whitespace or ')', while imageId may itself contain
    /// slashes. For example, a link whose path is draft-7/a/b.png gives ownerId draft-7 and imageId
    /// a/b.png.
    /// </summary>
    public static readonly Regex CalreroImageUrlRegex = new(
        @"hagiimag://(?<ownerId>[^/\s)]+)/(?<imageId>[^\s)]+)",
        RegexOptions.IgnoreCase | RegexOptions.Compiled);

    public static string ResolveSessionTitle(string? title)
    {
        // A null, empty or whitespace-only title is replaced by a fixed default; any other title
        // is returned untrimmed.
        return string.IsNullOrWhiteSpace(title) ? "新建会话" : title;
    }

    /// <summary>
    /// Always returns a usable object. Empty input, malformed JSON, and JSON whose root is not an
    /// object (an array or a number, for instance) all yield a new empty object, so any earlier
    /// content of that kind is dropped.
    /// </summary>
    public static JsonObject ParseMetadataObject(string? metadata)
    {
        if (string.IsNullOrWhiteSpace(metadata))
        {
            return new JsonObject();
        }

        try
        {
            // JsonNode.Parse returns a JsonArray or JsonValue for non-object roots; the as-cast
            // turns those into null and they fall through to an empty object.
            return JsonNode.Parse(metadata) as JsonObject ?? new JsonObject();
        }
        catch (JsonException)
        {
            return new JsonObject();
        }
    }

    public static string? UpsertScheduledPlanOrigin(string? metadata, SessionOrigin? origin)
    {
        if (origin == null)
        {
            // With no origin, the metadata string is returned as given, not re-serialized.
            return metadata;
        }

        var metadataObject = ParseMetadataObject(metadata);
        // The indexer overwrites any existing scheduledPlan entry, so repeated calls keep only the
        // latest origin.
        metadataObject["scheduledPlan"] = origin.ToMetadataObject();
        return metadataObject.ToJsonString();
    }

    public static string? UpsertCreatedByClient(string? metadata, SessionClientOrigin? clientOrigin)
    {
        if (clientOrigin == null)
        {
            // Same contract as UpsertScheduledPlanOrigin, but it writes the createdByClient key.
            return metadata;
        }

        var metadataObject = ParseMetadataObject(metadata);
        metadataObject["createdByClient"] = clientOrigin.ToMetadataObject();
        return metadataObject.ToJsonString();
    }

    public static SessionResponseDto BuildCreateSessionResponse(
        SessionCreationResult session,
        AIProviderType? chatExecutorType = null,
        ChatHeroSummaryDto? chatHero = null)
    {
        // IsActive comes from SessionRuntimeState, which combines the stored flag with the status,
        // not from session.IsActive alone.
        return new SessionResponseDto
        {
            SessionId = session.SessionId,
            Title = session.Title,
            Description = session.Description,
            ChiefComplaint = session.ChiefComplaint,
            Type = session.Type,
            Status = session.Status,
            Code = session.Code,
            IsActive = SessionRuntimeState.IsActiveForSummary(session.IsActive, session.Status),
            LastActiveAt = session.LastActiveAt,
            ProjectId = session.ProjectId,
            ProposalName = session.ProposalName,
            ProjectName = session.ProjectName,
            ProjectPath = session.ProjectPath,
            WorkingDirectory = session.WorkingDirectory,
            Metadata = session.Metadata,
            ChatExecutorType = session.Type == SessionType.Chat ? chatExecutorType : null,
            ChatHero = session.Type == SessionType.Chat ? chatHero : null
        };
    }

    public static SessionCreateCommand BuildSessionCreateCommand(
        Guid projectIdValue,
        string? title,
        SessionType sessionType,
        string? description,
        string? chiefComplaint,
        string? metadata = null,
        string? workingDirectory = null,
        SessionId? preferredSessionId = null)
    {
        // The title is passed through as given. ResolveSessionTitle is not applied here, so a
        // blank title reaches the command unchanged.
        return new SessionCreateCommand
        {
            ProjectId = ProjectId.New(projectIdValue),
            Title = title,
            Type = sessionType,
            Description = description,
            ChiefComplaint = chiefComplaint,
            Metadata = metadata,
            WorkingDirectory = workingDirectory,
            PreferredSessionId = preferredSessionId
        };
    }

    /// <summary>
    /// Replaces each draft image link in the content with the URL of its normalized image ref.
    /// Links whose ownerId does not start with draft- are left untouched. Every draft link must be
    /// backed by an original ref with the same URL and a normalized ref for the same image id, and
    /// that normalized ref must already belong to targetSessionId.
    /// </summary>
    public static string? RewriteDraftImageLinks(
        string? content,
        string targetSessionId,
        IReadOnlyList<SessionMessageImageRefDto>? originalImageRefs,
        IReadOnlyList<SessionMessageImageRefDto>? normalizedImageRefs)
    {
        if (string.IsNullOrWhiteSpace(content))
        {
            return content;
        }

        // Without original refs, content is returned unchanged unless it contains a draft link;
        // such a link cannot be resolved, so the request is rejected.
        if (originalImageRefs == null || originalImageRefs.Count == 0)
        {
            if (CalreroImageUrlRegex.IsMatch(content))
            {
                var containsDraftImageLink = CalreroImageUrlRegex.Matches(content)
                    .Any(match => match.Groups["ownerId"].Value.StartsWith("draft-", StringComparison.OrdinalIgnoreCase));
                if (containsDraftImageLink)
                {
                    throw new SessionCreationRequestException("Draft image links require matching draftImageRefs.");
                }
            }

            return content;
        }

        // Normalized refs are keyed by trimmed ImageId, ignoring case. ToDictionary throws on
        // duplicate keys, so two refs whose ids differ only in case cannot both be supplied.
        var normalizedByKey = normalizedImageRefs!.ToDictionary(
            imageRef => imageRef.ImageId.Trim(),
            imageRef => imageRef,
            StringComparer.OrdinalIgnoreCase);
        // Original refs are keyed by their full trimmed image URL. Null refs and refs with a blank
        // ImageId are skipped before the dictionary is built.
        var originalByUrl = originalImageRefs
            .Where(imageRef => imageRef != null && !string.IsNullOrWhiteSpace(imageRef.ImageId))
            .ToDictionary(
                imageRef => imageRef.CalreroImageUrl.Trim(),
                imageRef => imageRef,
                StringComparer.OrdinalIgnoreCase);

        return CalreroImageUrlRegex.Replace(content, match =>
        {
            var ownerId = match.Groups["ownerId"].Value.Trim();
            var imageId = match.Groups["imageId"].Value.Trim();

            if (!ownerId.StartsWith("draft-", StringComparison.OrdinalIgnoreCase))
            {
                return match.Value;
            }

            // The link's full text finds the original ref and its imageId group finds the
            // normalized ref, and both refs must carry the same ImageId. This ties the draft URL
            // to the normalized copy of the same image.
            if (!originalByUrl.TryGetValue(match.Value, out var originalImageRef)
                || !normalizedByKey.TryGetValue(imageId, out var normalizedImageRef)
                || !string.Equals(originalImageRef.ImageId, normalizedImageRef.ImageId, StringComparison.OrdinalIgnoreCase))
            {
                throw new SessionCreationRequestException(
                    $"Draft image link '{match.Value}' is invalid or missing from draftImageRefs.");
            }

            // A normalized ref that exists but belongs to another session is rejected instead of
            // being substituted.
            if (!string.Equals(normalizedImageRef.SessionId, targetSessionId, StringComparison.OrdinalIgnoreCase))
            {
                throw new SessionCreationRequestException(
                    $"Draft image link '{match.Value}' was not normalized to the target session.");
            }

            return normalizedImageRef.CalreroImageUrl;
        });
    }

    private static string NormalizeTargetProjectAccessType(string? accessType)
    {
        // Blank input defaults to write. Other input is trimmed and lowercased before matching, so
        // " READ " is accepted as read.
        var normalized = string.IsNullOrWhiteSpace(accessType) ? "write" : accessType.Trim().ToLowerInvariant();
        return normalized switch
        {
            "read" => normalized,
            "write" => normalized,
            _ => throw new SessionCreationRequestException(
                $"Unsupported target project accessType '{accessType}'. Expected 'read' or 'write'.")
        };
    }

    /// <summary>
    /// Validates and resolves each requested target project, throwing on the first invalid entry.
    /// The result is ordered by first appearance, except that a repeated project id keeps only its
    /// last entry and moves to that entry's position. For example, input A, B, A2 (A2 having A's
    /// id) yields B, A2.
    /// </summary>
    public static async Task<List<NormalizedTargetProject>> NormalizeTargetProjectsAsync(
        IProjectRepository projectRepository,
        IMonoSpecsService monoSpecsService,
        Guid ownerProjectId,
        IReadOnlyList<TargetProjectReferenceDto>? targetProjects)
    {
        if (targetProjects == null || targetProjects.Count == 0)
        {
            return [];
        }

        var normalizedByProjectId = new Dictionary<Guid, NormalizedTargetProject>();
        var orderedProjectIds = new List<Guid>();

        for (var index = 0; index < targetProjects.Count; index++)
        {
            var targetProject = targetProjects[index];
            var fieldPath = $"targetProjects[{index}]";

            // These checks run before the repository lookup, so an empty or owner project id never
            // reaches the database.
            if (targetProject.ProjectId == Guid.Empty)
            {
                throw new SessionCreationRequestException("Each target project must include a valid projectId.");
            }

            if (targetProject.ProjectId == ownerProjectId)
            {
                throw new SessionCreationRequestException(
                    $"{fieldPath}.projectId must not be the owner project; its repositories are already in scope.");
            }

            var normalizedProjectId = ProjectId.New(targetProject.ProjectId);
            var project = await projectRepository.GetByIdDirectAsync(normalizedProjectId);
            if (project == null)
            {
                throw new SessionCreationRequestException(
                    $"Target project '{targetProject.ProjectId}' does not exist.");
            }

            // This is validated for every entry, but its value is used only by the whole-project
            // branch; scoped and list entries take their access type from the scope or default to
            // read.
            var normalizedAccessType = NormalizeTargetProjectAccessType(targetProject.AccessType);
            var hasScope = targetProject.RepositoryScope != null;
            var hasList = targetProject.Repositories is { Count: > 0 };
            NormalizedTargetProject normalizedTargetProject;

            if (!hasScope && !hasList)
            {
                // Whole-project reference: no repository selection is carried.
                normalizedTargetProject = new NormalizedTargetProject(
                    targetProject.ProjectId,
                    project.Name,
                    project.Path,
                    normalizedAccessType,
                    null,
                    null);
            }
            else
            {
                // Catalog errors are reported against repositoryScope when a scope is given, even
                // if a repository list is given as well.
                var repositoryField = hasScope ? $"{fieldPath}.repositoryScope" : $"{fieldPath}.repositories";

                if (hasScope)
                {
                    var scopeError = TargetRepositoryScopeDto.Validate(
                        targetProject.RepositoryScope,
                        $"{fieldPath}.repositoryScope");
                    if (scopeError != null)
                    {
                        throw new SessionCreationRequestException(scopeError);
                    }
                }

                // The catalog is loaded whenever a scope or list is present, so a scope-only
                // reference still requires the project to have a MonoSpecs configuration.
                var catalog = await LoadRepositoryCatalogAsync(monoSpecsService, project, repositoryField);

                List<TargetRepositoryDto>? repositoryEntries = null;
                if (hasList)
                {
                    repositoryEntries = ValidateProjectRepositories(targetProject.Repositories!, catalog, fieldPath);
                }

                // A list without a scope gives the project read access; the per-repository access
                // levels are carried on the entries themselves.
                var projectAccessType = hasScope ? targetProject.RepositoryScope!.AccessType : "read";

                normalizedTargetProject = new NormalizedTargetProject(
                    targetProject.ProjectId,
                    project.Name,
                    project.Path,
                    projectAccessType,
                    repositoryEntries,
                    hasScope
                        ? new TargetRepositoryScopeDto
                        {
                            Mode = targetProject.RepositoryScope!.Mode,
                            AccessType = targetProject.RepositoryScope.AccessType,
                        }
                        : null);
            }

            // The whole entry has already been validated at this point, so an earlier duplicate
            // must still pass every check even though it is replaced.
            if (normalizedByProjectId.ContainsKey(targetProject.ProjectId))
            {
                // Keep the last occurrence while preserving overall order.
                orderedProjectIds.Remove(targetProject.ProjectId);
            }

            normalizedByProjectId[targetProject.ProjectId] = normalizedTargetProject;
            orderedProjectIds.Add(targetProject.ProjectId);
        }

        return orderedProjectIds
            .Select(projectId => normalizedByProjectId[projectId])
            .ToList();
    }

    /// <summary>
    /// Builds a map from normalized sub-repository path to repository info. A project that is not
    /// MonoSpecs, or has no config, gets the same "not supported" error. An invalid config gets an
    /// error that includes the service's message.
    /// </summary>
    private static async Task<Dictionary<string, RepositoryInfoDto>> LoadRepositoryCatalogAsync(
        IMonoSpecsService monoSpecsService,
        Project project,
        string repositoryField)
    {
        try
        {
            var config = await monoSpecsService.GetConfigAsync(project.Path);
            if (!config.IsMonoSpecs)
            {
                throw NoMonoSpecsRepositories(project, repositoryField);
            }

            var repositories = await monoSpecsService.GetSubRepositoriesAsync(project.Path);

            // Case-sensitive matching: paths taken from MonoSpecs metadata must round-trip exactly.
            var catalog = new Dictionary<string, RepositoryInfoDto>(StringComparer.Ordinal);
            foreach (var repository in repositories)
            {
                var normalizedCatalogPath = NormalizeCatalogPath(repository.Path);
                // Entries with no path, and the "." entry for the project root, are left out, so a
                // request path of "." never matches.
                if (normalizedCatalogPath == null || normalizedCatalogPath == ".")
                {
                    continue;
                }

                // Keep the first entry.
                catalog.TryAdd(normalizedCatalogPath, repository);
            }

            return catalog;
        }
        catch (MonoSpecsConfigNotFoundException)
        {
            throw NoMonoSpecsRepositories(project, repositoryField);
        }
        catch (MonoSpecsConfigInvalidException ex)
        {
            throw new SessionCreationRequestException(
                $"{repositoryField} cannot be checked: the MonoSpecs configuration of project '{project.Name}' is invalid. {ex.Message}");
        }
    }

    /// <summary>
    /// Builds the exception without throwing it, so each caller can throw it from its own branch.
    /// </summary>
    private static SessionCreationRequestException NoMonoSpecsRepositories(Project project, string repositoryField)
    {
        return new SessionCreationRequestException(
            $"{repositoryField} is not supported for project '{project.Name}' because it has no MonoSpecs configuration.");
    }

    /// <summary>
    /// Checks each requested path against the catalog and validates its access level. A repeated
    /// path keeps the last entry, moved to that entry's position, the same rule
    /// NormalizeTargetProjectsAsync uses for projects.
    /// </summary>
    private static List<TargetRepositoryDto> ValidateProjectRepositories(
        IReadOnlyList<TargetProjectRepositoryDto> entries,
        IReadOnlyDictionary<string, RepositoryInfoDto> catalog,
        string fieldPath)
    {
        // The per-repository access level belongs to the entry, so it is carried on each TargetRepositoryDto.
        var byPath = new Dictionary<string, TargetRepositoryDto>(StringComparer.Ordinal);
        var orderedPaths = new List<string>();

        for (var repositoryIndex = 0; repositoryIndex < entries.Count; repositoryIndex++)
        {
            var entry = entries[repositoryIndex];
            var repositoryFieldPath = $"{fieldPath}.repositories[{repositoryIndex}].path";
            // A null entry reaches NormalizeRepositoryPath with a null path, which becomes empty
            // and throws, so the later entry! dereference is only reached for non-null entries.
            var normalizedPath = NormalizeRepositoryPath(entry?.Path, repositoryFieldPath);

            if (!catalog.TryGetValue(normalizedPath, out var matched))
            {
                throw new SessionCreationRequestException(
                    $"{repositoryFieldPath} '{entry?.Path}' is not a repository of the referenced project.");
            }

            var repositoryAccessType = entry!.AccessType;
            // Unlike the project-level access type, this comparison is exact and case-sensitive,
            // so "Read" is rejected.
            if (!string.Equals(repositoryAccessType, "write", StringComparison.Ordinal)
                && !string.Equals(repositoryAccessType, "read", StringComparison.Ordinal))
            {
                throw new SessionCreationRequestException(
                    $"{fieldPath}.repositories[{repositoryIndex}].accessType '{repositoryAccessType}' is not supported. Expected 'write' or 'read'.");
            }

            if (byPath.ContainsKey(normalizedPath))
            {
                // Keep the last accessType while preserving order.
                orderedPaths.Remove(normalizedPath);
            }

            byPath[normalizedPath] = new TargetRepositoryDto
            {
                Path = normalizedPath,
                Name = matched.Name,
                DisplayName = string.IsNullOrWhiteSpace(matched.DisplayName) ? null : matched.DisplayName,
                AccessType = repositoryAccessType,
            };
            orderedPaths.Add(normalizedPath);
        }

        return orderedPaths.Select(key => byPath[key]).ToList();
    }

    /// <summary>
    /// Normalizes a request path to the catalog's form. For example, " .\./libs/core/ " becomes
    /// "././libs/core/" after trimming and slash conversion, then "libs/core/" once the leading
    /// "./" pairs are stripped, and finally "libs/core".
    /// </summary>
    private static string NormalizeRepositoryPath(string? path, string fieldPath)
    {
        var normalized = (path ?? string.Empty).Trim().Replace('\\', '/');
        while (normalized.StartsWith("./", StringComparison.Ordinal))
        {
            normalized = normalized[2..];
        }

        normalized = normalized.TrimEnd('/');

        // Rejects empty results, absolute paths, anything with a colon (such as a drive letter),
        // and any ".." segment; a single "." passes here but fails the catalog lookup.
        if (string.IsNullOrWhiteSpace(normalized)
            || normalized.StartsWith('/')
            || normalized.Contains(':')
            || normalized.Split('/').Any(segment => segment == ".."))
        {
            throw new SessionCreationRequestException(
                $"{fieldPath} '{path}' must be a relative repository path without '..' or a root.");
        }

        return normalized;
    }

    /// <summary>
    /// Lighter than NormalizeRepositoryPath: it only trims, converts backslashes and drops trailing
    /// slashes, returning null for a blank result; it neither strips a leading "./" nor throws.
    /// </summary>
    private static string? NormalizeCatalogPath(string? path)
    {
        var normalized = path?.Trim().Replace('\\', '/').TrimEnd('/');
        return string.IsNullOrWhiteSpace(normalized) ? null : normalized;
    }

    public static async Task<SessionCreationResult> CreateSessionThroughManagerAsync(
        IGrainFactory grainFactory,
        SessionCreateCommand command)
    {
        // The manager grain is looked up by the command's project id, so every session of a
        // project is created through that project's manager.
        var sessionManager = grainFactory.GetSessionManagerGrain(command.ProjectId);
        return await sessionManager.CreateSessionAsync(command);
    }
}
