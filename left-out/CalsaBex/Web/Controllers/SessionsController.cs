/*
 * Serves the session HTTP endpoints: creating chat and proposal sessions, reading one session, and
 * archiving a chat session. Creation builds a command, sends it to the session-manager grain for
 * the project, and maps the returned SessionCreationResult into a SessionResponseDto. Follow-up
 * work, such as proposal initialization or hero lookup, goes to that session's own grain. Session
 * metadata is a JSON object string. The helpers parse it leniently, turning bad or non-object JSON
 * into an empty object, and rewrite single keys while keeping the rest. Auto-task helpers
 * normalize request inputs and shape 400 payloads and failure metadata.
 */
using CalsaBex.DomainServices;
using CalsaBex.Models;
using CalsaBex.ClaudeHelper.Services;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Microsoft.Extensions.Primitives;
using Orleans;
using CalsaBex.Orleans;
using CalsaBex.Web.Attributes;
using CalsaBex.Application.Contracts;
using CalsaBex.SignalR;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics;
using System.Text.Json;
using System.Text.Json.Nodes;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.Application.Contracts.Configuration;
using CalsaBex.ClaudeHelper.AI;
using CalsaBex.ClaudeHelper.AI.Prompts;
using CalsaBex.ClaudeHelper.AI.Prompts.Models;
using PCode.Configuration;
using Volo.Abp;
using Volo.Abp.AspNetCore.Mvc;
using Volo.Abp.DependencyInjection;

namespace CalsaBex.Web.Controllers;

[AutoConstructor]
[ApiController]
[Route("api/[controller]")]
public partial class SessionsController : AbpControllerBase
{
    /// <summary>
    /// Only this exact string counts as the main checkout, because IsMainRepositoryPath compares
    /// ordinally. After NormalizeRepositoryPath trims, " . " becomes "." and matches, but "./" does
    /// not.
    /// </summary>
    private const string MainRepositoryPath = ".";
    /// <summary>
    /// Both prefixes are matched only at the start of a prompt id, ignoring case, so
    /// "Claude-MD-Update.full" counts as a document-maintenance prompt.
    /// </summary>
    private const string UnifiedDocMaintenancePromptPrefix = "claude-md-update.";
    private const string AutoComposeCommitPromptPrefix = "auto-compose-commit.";
    /// <summary>
    /// These three are the only target-branch modes NormalizeTargetBranchMode accepts, after
    /// trimming and lower-casing the input.
    /// </summary>
    private const string AutoComposeTargetBranchModeCurrent = "current";
    private const string AutoComposeTargetBranchModeNewCustom = "new-custom";
    private const string AutoComposeTargetBranchModeAiGeneratedNew = "ai-generated-new";
    /// <summary>
    /// Chat binding is stored as a nested object under this key, holding the hero id and executor
    /// type keys below. The original chief complaint sits at the top level of the metadata.
    /// </summary>
    private const string ChatBindingMetadataKey = "chatBinding";
    private const string ChatHeroIdMetadataKey = "heroId";
    private const string ChatExecutorTypeMetadataKey = "executorType";
    private const string OriginalChiefComplaintMetadataKey = "originalChiefComplaint";

    private readonly ISessionRepository _sessionRepository;
    private readonly IProjectRepository _projectRepository;
    private readonly IHeroRepository _heroRepository;
    private readonly IGrainFactory _grainFactory;
    private readonly ILogger<SessionsController> _logger;
    private readonly IOpenSpecFileService _openSpecFileService;
    private readonly IMessageService _messageService;
    private readonly ISessionAppService _sessionAppService;
    private readonly IRootServiceProvider _rootServiceProvider;
    private readonly IVsCodeLauncherService _vsCodeLauncherService;
    private readonly IWorkspaceService _workspaceService;
    private readonly OpenSpecValidationService _openSpecValidationService;
    private readonly IProposalNameValidationService _proposalNameValidationService;
    private readonly IMonoSpecsService _monoSpecsService;
    private readonly IPromptProvider _promptProvider;
    private readonly IGitService _gitService;
    private readonly IOptions<HeroSystemSettingsConfiguration> _heroSettingsOptions;

    private const int MaxSessionListCount = 25;

    private static bool IsUnifiedDocumentMaintenancePrompt(string promptId)
    {
        return promptId.StartsWith(UnifiedDocMaintenancePromptPrefix, StringComparison.OrdinalIgnoreCase);
    }

    private static bool IsAutoComposeCommitPrompt(string promptId)
    {
        return promptId.StartsWith(AutoComposeCommitPromptPrefix, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Returns null for blank input, for malformed JSON, and for JSON without a GitProfile. A
    /// non-null result therefore always has a profile whose Id, Name and Email are non-null
    /// strings. Only JsonException is caught here.
    /// </summary>
    private static AutoComposeRuntimeContextMessage? TryParseAutoComposeRuntimeContext(string? message)
    {
        if (string.IsNullOrWhiteSpace(message))
        {
            return null;
        }

        try
        {
            // Property names match regardless of case, so both "gitProfile" and "GitProfile" bind.
            var context = JsonSerializer.Deserialize<AutoComposeRuntimeContextMessage>(
                message,
                new JsonSerializerOptions
                {
                    PropertyNameCaseInsensitive = true
                });

            if (context?.GitProfile == null)
            {
                return null;
            }

            context.GitProfile.Id = context.GitProfile.Id?.Trim() ?? string.Empty;
            context.GitProfile.Name = context.GitProfile.Name?.Trim() ?? string.Empty;
            context.GitProfile.Email = context.GitProfile.Email?.Trim() ?? string.Empty;
            return context;
        }
        catch (JsonException)
        {
            return null;
        }
    }

    /// <summary>
    /// A blank mode means "current". Known modes match case-insensitively, so " New-Custom "
    /// returns "new-custom". An unrecognized value such as "main" returns null, which lets callers
    /// tell an invalid mode apart from an omitted one.
    /// </summary>
    private static string? NormalizeTargetBranchMode(string? targetBranchMode)
    {
        if (string.IsNullOrWhiteSpace(targetBranchMode))
        {
            return AutoComposeTargetBranchModeCurrent;
        }

        return targetBranchMode.Trim().ToLowerInvariant() switch
        {
            AutoComposeTargetBranchModeCurrent => AutoComposeTargetBranchModeCurrent,
            AutoComposeTargetBranchModeNewCustom => AutoComposeTargetBranchModeNewCustom,
            AutoComposeTargetBranchModeAiGeneratedNew => AutoComposeTargetBranchModeAiGeneratedNew,
            _ => null
        };
    }

    /// <summary>
    /// Blank becomes null so that "no path given" has a single representation; any other value is
    /// returned trimmed.
    /// </summary>
    private static string? NormalizeRepositoryPath(string? repositoryPath)
    {
        if (string.IsNullOrWhiteSpace(repositoryPath))
        {
            return null;
        }

        return repositoryPath.Trim();
    }

    /// <summary>
    /// Detect the semantic sentinel of "this is the main checkout". PROGRAMMER cannot
    /// see its own absolute repo path, so the convention is to send ".". Anything
    /// else is treated as an absolute secondary repo path; we never compare two
    /// absolute paths directly because junctions, mapped drives, and case folding all
    /// throw off string equality.
    /// </summary>
    private static bool IsMainRepositoryPath(string repositoryPath)
    {
        return string.Equals(repositoryPath, MainRepositoryPath, StringComparison.Ordinal);
    }

    /// <summary>
    /// Builds a 400 body that always carries "error" and adds each optional field only when it is
    /// non-blank. For example, error "dirty tree" with currentBranch "dev" serializes to just those
    /// two keys, with no null or empty entries.
    /// </summary>
    private BadRequestObjectResult BuildAutoTaskFailure(
        string error,
        string? repositoryPath = null,
        string? workingDirectory = null,
        string? scriptKey = null,
        string? rejectedPrecondition = null,
        string? currentBranch = null)
    {
        var payload = new Dictionary<string, object?>
        {
            ["error"] = error
        };

        if (!string.IsNullOrWhiteSpace(repositoryPath))
        {
            payload["repositoryPath"] = repositoryPath;
        }

        if (!string.IsNullOrWhiteSpace(workingDirectory))
        {
            payload["workingDirectory"] = workingDirectory;
        }

        if (!string.IsNullOrWhiteSpace(scriptKey))
        {
            payload["scriptKey"] = scriptKey;
        }

        if (!string.IsNullOrWhiteSpace(rejectedPrecondition))
        {
            payload["rejectedPrecondition"] = rejectedPrecondition;
        }

        if (!string.IsNullOrWhiteSpace(currentBranch))
        {
            payload["currentBranch"] = currentBranch;
        }

        return BadRequest(payload);
    }

    /// <summary>
    /// Records a "failed" auto-task dispatch on the session and returns a copy of the creation
    /// result carrying the new metadata; the record passed in is left unchanged. When the session
    /// cannot be reloaded, the metadata is updated only in the returned copy and nothing is stored.
    /// </summary>
    private async Task<SessionCreationResult> MarkAutoTaskDispatchFailedAsync(
        SessionCreationResult createdSession,
        string promptId,
        string? repositoryPath,
        string? workingDirectory,
        string error)
    {
        var session = await _sessionRepository.FindAsync(createdSession.SessionId);
        if (session is null)
        {
            return createdSession with
            {
                Metadata = AutoTaskDispatchMetadata.Upsert(createdSession.Metadata, "failed", promptId, repositoryPath, workingDirectory, error)
            };
        }

        // The metadata is written to the repository before the broadcast, so the failure state is
        // stored even if notifying clients fails.
        session.Metadata = AutoTaskDispatchMetadata.Upsert(session.Metadata, "failed", promptId, repositoryPath, workingDirectory, error);

        await _sessionRepository.UpdateAsync(session);

        // Broadcast errors are logged and swallowed so that a messaging problem does not replace
        // the original dispatch error the caller is reporting.
        try
        {
            var sessionDto = await _sessionAppService.BuildSessionResponseDtoAsync(session);
            await _messageService.SendSessionUpdatedAsync(session.Id, sessionDto);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Failed to broadcast auto-task dispatch failure for session {SessionId}", session.Id.Value);
        }

        return createdSession with
        {
            Metadata = session.Metadata
        };
    }

    /// <summary>
    /// Archives a session only if it exists and is a Chat session. A missing session returns the
    /// 404 result supplied by RequireSessionSnapshotAsync, and any other type gets a 400 naming the
    /// actual type. The archive itself is delegated to the session grain.
    /// </summary>
    [HttpPost("{sessionId:guid}/archive-chat")]
    [ProducesResponseType(typeof(SimpleMessageResponseDto), 200)]
    [ProducesResponseType(typeof(ErrorDto), 400)]
    [ProducesResponseType(404)]
    [ProducesResponseType(typeof(ErrorDto), 500)]
    [Produces("application/json")]
    public async Task<ActionResult<SimpleMessageResponseDto>> ArchiveChatSession(Guid sessionId)
    {
        var sessionIdValue = SessionId.New(sessionId);
        var (exists, session, notFoundResult) = await RequireSessionSnapshotAsync(sessionIdValue);
        if (!exists)
        {
            _logger.LogInformation("ArchiveChatSession: Session {SessionId} not found", sessionId);
            return notFoundResult!;
        }

        if (session!.Type != SessionType.Chat)
        {
            _logger.LogInformation("ArchiveChatSession: Session {SessionId} is not a Chat session, type is {SessionType}", sessionId, session.Type);
            return BadRequest(new ErrorDto { Error = $"Only Chat sessions can be archived using this endpoint. Session type is {session.Type}" });
        }

        try
        {
            _logger.LogInformation("Archiving chat session {SessionId}", sessionId);
            // Any exception from the grain becomes a 500 with a generic message, and the details
            // go only to the log.
            var sessionGrain = GrainFactoryExtensions.GetSessionGrain(_grainFactory, sessionIdValue);
            await sessionGrain.ArchiveChatAsync(sessionIdValue);
            _logger.LogInformation("Chat session {SessionId} archived successfully", sessionId);

            return Ok(new SimpleMessageResponseDto { Message = "Chat session archived successfully" });
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to archive chat session {SessionId}", sessionId);
            return StatusCode(500, new ErrorDto { Error = "Failed to archive chat session" });
        }
    }

    /// <summary>
    /// Only "proposal", in any letter case, maps to Proposal. Null, empty or any other value falls
    /// back to Chat, which CreateSession then rejects.
    /// </summary>
    private static SessionType ResolveRequestedSessionType(string? type)
    {
        return type?.ToLowerInvariant() switch
        {
            "proposal" => SessionType.Proposal,
            _ => SessionType.Chat,
        };
    }

    /// <summary>
    /// A blank title is replaced with a fixed default title; any other title is kept exactly as
    /// given, untrimmed.
    /// </summary>
    private static string ResolveSessionTitle(string? title)
    {
        return string.IsNullOrWhiteSpace(title) ? "新建会话" : title;
    }

    /// <summary>
    /// Returns null when no hero is given. Otherwise the hero id must parse as a non-empty GUID and
    /// refer to an existing, enabled hero; each failure throws BadHttpRequestException, which
    /// surfaces as a client error. The id is returned in canonical lower-case hyphenated form, so "
    /// 3F2504E0-4F89-11D3-9A0C-0305E82C3301 " becomes "3f2504e0-4f89-11d3-9a0c-0305e82c3301".
    /// </summary>
    private async Task<string?> ValidateBoundChatHeroAsync(string? heroId)
    {
        if (string.IsNullOrWhiteSpace(heroId))
        {
            return null;
        }

        var normalizedHeroId = heroId.Trim();
        if (!Guid.TryParse(normalizedHeroId, out var parsedHeroId) || parsedHeroId == Guid.Empty)
        {
            throw new BadHttpRequestException("The hero bound to this chat is no longer available. Please choose another hero.");
        }

        var hero = await _heroRepository.FindAsync(HeroId.From(parsedHeroId));
        if (hero == null)
        {
            throw new BadHttpRequestException("The hero bound to this chat is no longer available. Please choose another hero.");
        }

        if (!hero.IsEnabled)
        {
            throw new BadHttpRequestException("The hero bound to this chat is disabled and cannot handle new messages.");
        }

        return parsedHeroId.ToString();
    }

    /// <summary>
    /// Always yields an object that callers can index and modify. Blank input, malformed JSON, and
    /// JSON that is not an object (such as "[1]" or "null") all become an empty object.
    /// </summary>
    private static JsonObject ParseMetadataObject(string? metadata)
    {
        if (string.IsNullOrWhiteSpace(metadata))
        {
            return new JsonObject();
        }

        try
        {
            return JsonNode.Parse(metadata) as JsonObject ?? new JsonObject();
        }
        catch (System.Text.Json.JsonException)
        {
            return new JsonObject();
        }
    }

    private static string? GetChatHeroIdFromSessionMetadata(string? metadata)
    {
        var metadataObject = ParseMetadataObject(metadata);

        // Null-conditional access returns null whenever chatBinding or heroId is absent.
        return metadataObject[ChatBindingMetadataKey]?[ChatHeroIdMetadataKey]?.GetValue<string>()?.Trim();
    }

    private static AIProviderType? GetChatExecutorTypeFromSessionMetadata(string? metadata)
    {
        var metadataObject = ParseMetadataObject(metadata);
        var executorType = metadataObject[ChatBindingMetadataKey]?[ChatExecutorTypeMetadataKey]?.GetValue<string>()?.Trim();
        if (string.IsNullOrWhiteSpace(executorType))
        {
            return null;
        }

        // The enum name is parsed ignoring case; a missing, blank or unparsable value yields null
        // rather than a default provider.
        return Enum.TryParse<AIProviderType>(executorType, true, out var parsedExecutorType)
            ? parsedExecutorType
            : null;
    }

    private static string? GetOriginalChiefComplaintFromSessionMetadata(string? metadata)
    {
        var metadataObject = ParseMetadataObject(metadata);
        var originalChiefComplaint = metadataObject[OriginalChiefComplaintMetadataKey]?.GetValue<string>()?.Trim();

        return string.IsNullOrWhiteSpace(originalChiefComplaint)
            ? null
            : originalChiefComplaint;
    }

    /// <summary>
    /// Leaves the metadata untouched, even if it is malformed, when there is nothing to bind.
    /// Otherwise the whole chatBinding object is replaced, not merged: passing only a hero id drops
    /// any executor type stored earlier. Other top-level keys survive, but malformed input is
    /// replaced by an object holding only chatBinding.
    /// </summary>
    private static string? UpsertChatBindingMetadata(
        string? metadata,
        string? heroId,
        AIProviderType? executorType = null)
    {
        if (string.IsNullOrWhiteSpace(heroId) && !executorType.HasValue)
        {
            return metadata;
        }

        var metadataObject = ParseMetadataObject(metadata);
        var chatBindingObject = new JsonObject();

        if (!string.IsNullOrWhiteSpace(heroId))
        {
            chatBindingObject[ChatHeroIdMetadataKey] = heroId;
        }

        if (executorType.HasValue)
        {
            chatBindingObject[ChatExecutorTypeMetadataKey] = executorType.Value.ToString();
        }

        metadataObject[ChatBindingMetadataKey] = chatBindingObject;

        return metadataObject.ToJsonString();
    }

    /// <summary>
    /// A blank complaint leaves the metadata as given. Otherwise the key is set to the trimmed
    /// text, and other top-level keys are preserved.
    /// </summary>
    private static string? UpsertOriginalChiefComplaintMetadata(string? metadata, string? originalChiefComplaint)
    {
        if (string.IsNullOrWhiteSpace(originalChiefComplaint))
        {
            return metadata;
        }

        var metadataObject = ParseMetadataObject(metadata);
        metadataObject[OriginalChiefComplaintMetadataKey] = originalChiefComplaint.Trim();

        return metadataObject.ToJsonString();
    }

    /// <summary>
    /// Executor type and hero are included only for Chat sessions and are forced to null for any
    /// other type. IsActive is derived from both the raw flag and the status, and IsMonoSpecs is
    /// always false in responses built here.
    /// </summary>
    private static SessionResponseDto BuildCreateSessionResponse(
        SessionCreationResult session,
        AIProviderType? chatExecutorType = null,
        ChatHeroSummaryDto? chatHero = null)
    {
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
            EnableIndependentWorkspace = session.EnableIndependentWorkspace,
            WorkingDirectory = session.WorkingDirectory,
            BaseBranch = session.BaseBranch,
            ChatExecutorType = session.Type == SessionType.Chat ? chatExecutorType : null,
            Metadata = session.Metadata,
            IsMonoSpecs = false,
            ChatHero = session.Type == SessionType.Chat ? chatHero : null
        };
    }

    private static SessionCreateCommand BuildSessionCreateCommand(
        Guid projectIdValue,
        string title,
        SessionType sessionType,
        string? description,
        string? chiefComplaint,
        bool enableIndependentWorkspace,
        string? baseBranch,
        string? metadata = null,
        string? workingDirectory = null)
    {
        return new SessionCreateCommand
        {
            ProjectId = ProjectId.New(projectIdValue),
            Title = title,
            Type = sessionType,
            Description = description,
            ChiefComplaint = chiefComplaint,
            EnableIndependentWorkspace = enableIndependentWorkspace,
            BaseBranch = baseBranch,
            Metadata = metadata,
            WorkingDirectory = workingDirectory
        };
    }

    /// <summary>
    /// The manager grain is keyed by project id, so every creation for a project runs through that
    /// project's grain.
    /// </summary>
    private async Task<SessionCreationResult> CreateSessionThroughManagerAsync(SessionCreateCommand command)
    {
        var sessionManagerGrain = GrainFactoryExtensions.GetSessionManagerGrain(_grainFactory, command.ProjectId);
        return await sessionManagerGrain.CreateSessionAsync(command);
    }

    /// <summary>
    /// The hero and executor type are passed through as received, and the manager grain decides
    /// what to bind. If its result has no hero, the session grain is asked for one. The hero's
    /// executor type is used only when the result carried none, so an executor type already in the
    /// result wins.
    /// </summary>
    [HttpPost("chat")]
    [ProducesResponseType(typeof(SessionResponseDto), 200)]
    [ProducesResponseType(400)]
    public async Task<SessionResponseDto> CreateChatSession([FromBody] CreateChatSessionRequest request)
    {
        var title = ResolveSessionTitle(request.Title);
        var sessionManagerGrain = GrainFactoryExtensions.GetSessionManagerGrain(_grainFactory, ProjectId.New(request.ProjectId));
        var created = await sessionManagerGrain.CreateChatSessionAsync(new ChatSessionCreateCommand
        {
            ProjectId = ProjectId.New(request.ProjectId),
            Title = title,
            HeroId = request.HeroId,
            ExecutorType = request.ExecutorType
        });

        var chatHero = created.ChatHero;
        var chatExecutorType = created.ChatExecutorType;

        if (chatHero == null)
        {
            var sessionGrain = GrainFactoryExtensions.GetSessionGrain(_grainFactory, created.Session.SessionId);
            chatHero = await sessionGrain.GetChatHeroAsync();
            chatExecutorType ??= chatHero?.ExecutorType;
        }

        return BuildCreateSessionResponse(created.Session, chatExecutorType, chatHero);
    }

    [HttpPost]
    [ProducesResponseType(typeof(SessionResponseDto), 200)]
    [ProducesResponseType(400)]
    public async Task<SessionResponseDto> CreateSession([FromBody] CreateSessionRequest request)
    {
        var effectiveType = ResolveRequestedSessionType(request.Type);

        // Chat and any unrecognized type are rejected here because chat creation has its own
        // endpoint with hero binding.
        if (effectiveType != SessionType.Proposal)
        {
            throw new BusinessException($"Session type '{request.Type}' is not supported in this endpoint. Use the dedicated chat creation endpoint for chat sessions.");
        }

        var title = ResolveSessionTitle(request.Title);
        // Blank complaints become null and others are trimmed, so later checks can rely on either
        // null or real text.
        var chiefComplaint = string.IsNullOrWhiteSpace(request.ChiefComplaint) ? null : request.ChiefComplaint.Trim();
        var originalChiefComplaint = string.IsNullOrWhiteSpace(request.OriginalChiefComplaint) ? null : request.OriginalChiefComplaint.Trim();

        // Process and normalize target repositories for this proposal collaboration tree
        var targetReposList = new List<TargetRepositoryDto>();
        if (request.TargetRepositories is { Count: > 0 })
        {
            foreach (var repo in request.TargetRepositories)
            {
                // Missing access types default to "write" on the request objects themselves; only
                // Path and Name are copied into metadata below.
                repo.AccessType ??= "write";
            }

            targetReposList = request.TargetRepositories;
        }

        string? metadata = null;
        var projectIdValue = ProjectId.New(request.ProjectId);
        
        // The trimmed chief complaint is passed as both the description and the chief complaint.
        // Metadata is attached afterwards, once it has been fully assembled.
        var sessionCommand = BuildSessionCreateCommand(
            request.ProjectId,
            title,
            effectiveType,
            chiefComplaint,
            chiefComplaint,
            request.EnableIndependentWorkspace,
            request.BaseBranch);

        // The GitHub issue, when present, starts the metadata, stamped with the current UTC time
        // as syncedAt.
        if (request.GitHubIssue != null)
        {
            var githubIssueObj = new
            {
                githubIssue = new 
                { 
                    owner = request.GitHubIssue.Owner, 
                    repo = request.GitHubIssue.Repo,
                    issueNumber = request.GitHubIssue.IssueNumber,
                    issueTitle = request.GitHubIssue.IssueTitle,
                    issueUrl = request.GitHubIssue.IssueUrl,
                    syncedAt = DateTime.UtcNow
                }
            };
            metadata = JsonSerializer.Serialize(githubIssueObj);
        }

        if (targetReposList.Count > 0)
        {
            // The existing metadata is re-parsed so that the githubIssue key written above is kept
            // alongside targetRepositories.
            var rootObj = ParseMetadataObject(metadata);
            rootObj["targetRepositories"] = JsonSerializer.SerializeToNode(targetReposList.Select(r => new { r.Path, r.Name }).ToList());
            metadata = rootObj.ToJsonString();

            _logger.LogInformation(
                "Successfully prepared {Count} target repositories in metadata for proposal create request in project {ProjectId}",
                targetReposList.Count,
                projectIdValue);
        }

        // Applied last so the original complaint is added on top of the issue and repository keys,
        // and is skipped when it is blank.
        metadata = UpsertOriginalChiefComplaintMetadata(metadata, originalChiefComplaint);
        sessionCommand = sessionCommand with { Metadata = metadata };

        var created = await CreateSessionThroughManagerAsync(sessionCommand);
        var createdSessionId = created.SessionId;
        var createdProjectPath = created.ProjectPath;

        // Proposal initialization runs only when there is a chief complaint. Its task is
        // discarded, so the response returns before initialization finishes and any exception from
        // it is not observed here.
        if (!string.IsNullOrEmpty(chiefComplaint))
        {
            var sessionGrain = GrainFactoryExtensions.GetSessionGrain(_grainFactory, createdSessionId);
            _ = sessionGrain.InitializeProposalSessionAsync(new ProposalSessionInitializationCommand
            {
                SessionId = createdSessionId,
                Title = title,
                ChiefComplaint = chiefComplaint,
                ProjectPath = createdProjectPath,
                EnableIndependentWorkspace = request.EnableIndependentWorkspace,
                IsDefaultTitle = request.IsDefaultTitle,
                OriginalChiefComplaint = originalChiefComplaint
            });
        }

        return BuildCreateSessionResponse(created);
    }

    /// <summary>
    /// Get session by session ID
    /// </summary>
    /// <param name="sessionId">Session ID</param>
    /// <returns>SessionResponseDto with session details</returns>
    [HttpGet("{sessionId}")]
    [ProducesResponseType(typeof(SessionResponseDto), 200)]
    [ProducesResponseType(404)]
    [ProducesResponseType(400)]
    [ProducesResponseType(500)]
    [Produces("application/json")]
    public async Task<IActionResult> GetSession(
        string sessionId)
    {
        // Unlike the archive route, this one has no guid constraint, so the raw string goes
        // straight to SessionId.From. The snapshot helper's 404 result is returned unchanged when
        // the session is missing.
        var sessionIdValue = SessionId.From(sessionId);
        var (exists, sessionDto, notFoundResult) = await RequireSessionSnapshotAsync(sessionIdValue);
        if (!exists)
        {
            return notFoundResult!;
        }

        return Ok(sessionDto);
    }
}
