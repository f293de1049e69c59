/*
 * Builds and inserts session entities using codes the caller hands in; it never picks a code
 * itself and only reports the baseline to continue from. Each create method loads the project
 * before inserting, then merges the stored session with the project's name and path through
 * ToResult. Chat creation also picks a hero, from the command or a fallback, and records it in the
 * session metadata. The CalreroTask preparation only reads projects and writes nothing.
 */
using System.Text.Json.Nodes;
using CalsaBex.DomainServices;
using CalsaBex.Models;
using Volo.Abp.Domain.Services;

namespace CalsaBex.Orleans;

/// <summary>
/// The session manager's access to the session and project repositories: it reads the code
/// baseline, inserts the sessions the grain has allocated codes for, and resolves the projects a
/// CalreroTask context names.
/// </summary>
[AutoConstructor]
internal partial class SessionManagerGrainDbService : DomainService
{
    /// <summary>
    /// With a hero bound, the metadata holds "chatBinding": { "heroId": "&lt;guid&gt;" } next to
    /// any existing keys.
    /// </summary>
    private const string ChatBindingMetadataKey = "chatBinding";
    private const string ChatHeroIdMetadataKey = "heroId";

    private readonly ISessionRepository _sessionRepository;
    private readonly IProjectRepository _projectRepository;
    private readonly IHeroRepository _heroRepository;

    internal async Task<SessionCode> GetNextSessionCodeBaselineAsync(ProjectId projectId)
    {
        // The next code follows the highest stored one; a project without sessions starts at 1.
        var maxCode = await _sessionRepository.GetMaxCodeByProjectIdAsync(projectId);
        return maxCode is { } code ? SessionCode.Next(code) : SessionCode.From(1);
    }

    /// <summary>
    /// The caller supplies the code; PreferredSessionId lets the caller fix the session id, and
    /// otherwise a new one is generated.
    /// </summary>
    internal async Task<SessionCreationResult> CreateSessionAsync(SessionCreateCommand command, SessionCode code)
    {
        var project = await _projectRepository.GetAsync(command.ProjectId);
        var session = new Session(
            command.PreferredSessionId ?? SessionId.New(),
            command.ProjectId,
            code,
            command.Title,
            command.Type,
            command.Description,
            command.ChiefComplaint)
        {
            WorkingDirectory = command.WorkingDirectory,
            Metadata = command.Metadata
        };

        // autoSave writes the row as part of this call, so the returned result reflects the stored
        // entity.
        return ToResult(await _sessionRepository.InsertAsync(session, autoSave: true), project);
    }

    internal async Task<ChatSessionCreateResult> CreateChatSessionAsync(
        ChatSessionCreateCommand command,
        SessionCode code,
        string? fallbackHeroId)
    {
        var project = await _projectRepository.GetAsync(command.ProjectId);
        // A non-blank hero id on the command wins, trimmed; otherwise the fallback is used, which
        // may itself be null.
        var heroId = string.IsNullOrWhiteSpace(command.HeroId) ? fallbackHeroId : command.HeroId.Trim();
        // An id that is not a GUID, including a null one, skips the lookup. Then, or when no hero
        // is found, the chat session is created unbound and every hero field in the result is
        // null.
        var hero = Guid.TryParse(heroId, out var heroGuid)
            ? await _heroRepository.GetByIdDirectAsync(HeroId.From(heroGuid))
            : null;

        var session = new Session(SessionId.New(), command.ProjectId, code, command.Title, SessionType.Chat)
        {
            WorkingDirectory = command.WorkingDirectory,
            // The hero binding is kept in the metadata, where the session grain reads it back.
            Metadata = hero is null ? command.Metadata : BindChatHero(command.Metadata, hero.Id.Value.ToString())
        };
        var inserted = await _sessionRepository.InsertAsync(session, autoSave: true);

        return new ChatSessionCreateResult
        {
            Session = ToResult(inserted, project),
            ChatExecutorType = hero?.ExecutorType,
            ChatHero = hero is null
                ? null
                : new ChatHeroSummaryDto
                {
                    HeroId = hero.Id.Value.ToString(),
                    Name = hero.Name,
                    Description = hero.Description,
                    Icon = hero.Icon,
                    ExecutorType = hero.ExecutorType
                }
        };
    }

    internal Task<bool> IsProposalNameLinkedAsync(ProjectId projectId, string proposalName)
        => _sessionRepository.IsProposalNameInUseAsync(projectId, proposalName);

    /// <summary>
    /// Setting ProposalName here is what IsProposalNameLinkedAsync later finds for this project.
    /// </summary>
    internal async Task<SessionCreationResult> CreateImportedProposalSessionAsync(
        ProjectId projectId,
        ProposalImportItem item,
        SessionCode code)
    {
        var project = await _projectRepository.GetAsync(projectId);
        var session = new Session(
            SessionId.New(),
            projectId,
            code,
            item.Title,
            SessionType.Proposal,
            item.Description)
        {
            ProposalName = item.ProposalName,
            Metadata = item.Metadata
        };

        return ToResult(await _sessionRepository.InsertAsync(session, autoSave: true), project);
    }

    internal async Task<CalreroTaskContextResult> PrepareCalreroTaskContextAsync(CalreroTaskContextCommand command)
    {
        var project = await _projectRepository.GetAsync(command.ProjectId);
        var projectsToScan = new List<CalreroTaskProjectReference>();
        // A null ProjectIds scans only the command's project. An explicit list is used as given
        // and need not include that project; when it does, the already-loaded project is reused
        // rather than fetched again.
        foreach (var projectId in command.ProjectIds ?? [command.ProjectId])
        {
            var scanned = projectId == command.ProjectId ? project : await _projectRepository.GetAsync(projectId);
            projectsToScan.Add(new CalreroTaskProjectReference
            {
                ProjectId = scanned.Id,
                ProjectName = scanned.Name,
                ProjectPath = scanned.Path
            });
        }

        // A blank repository path counts as none, so WorkingDirectory falls back to the project
        // path and ResolvedRepositoryPath stays null. For example, " /src/app " becomes "/src/app"
        // for both.
        var repositoryPath = string.IsNullOrWhiteSpace(command.RepositoryPath) ? null : command.RepositoryPath.Trim();
        return new CalreroTaskContextResult
        {
            ProjectId = project.Id,
            ProjectName = project.Name,
            ProjectPath = project.Path,
            WorkingDirectory = repositoryPath ?? project.Path,
            ProjectsToScan = projectsToScan,
            TargetType = command.TargetType,
            ResolvedRepositoryPath = repositoryPath,
            VaultId = command.VaultId
        };
    }

    /// <summary>
    /// Existing keys are kept and any earlier chatBinding is replaced: {"a":1} becomes
    /// {"a":1,"chatBinding":{"heroId":"..."}}. Valid JSON that is not an object, such as an array,
    /// is discarded in favour of a new object.
    /// </summary>
    private static string BindChatHero(string? metadata, string heroId)
    {
        var root = string.IsNullOrWhiteSpace(metadata)
            ? new JsonObject()
            : JsonNode.Parse(metadata) as JsonObject ?? new JsonObject();
        root[ChatBindingMetadataKey] = new JsonObject { [ChatHeroIdMetadataKey] = heroId };
        return root.ToJsonString();
    }

    /// <summary>
    /// Code is unwrapped to its raw value; the project supplies only its name and path.
    /// </summary>
    private static SessionCreationResult ToResult(Session session, Project project)
    {
        return new SessionCreationResult
        {
            SessionId = session.Id,
            ProjectId = session.ProjectId,
            ProjectName = project.Name,
            ProjectPath = project.Path,
            Title = session.Title,
            Type = session.Type,
            Status = session.Status,
            Code = session.Code.Value,
            IsActive = session.IsActive,
            LastActiveAt = session.LastActiveAt,
            Description = session.Description,
            ChiefComplaint = session.ChiefComplaint,
            ProposalName = session.ProposalName,
            WorkingDirectory = session.WorkingDirectory,
            Metadata = session.Metadata
        };
    }
}
