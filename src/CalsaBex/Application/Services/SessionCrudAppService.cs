using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using CalsaBex.Application.Contracts;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.Application.Contracts.Sessions;
using CalsaBex.DomainServices;
using CalsaBex.Models;
using CalsaBex.Orleans;
using CalsaBex.SignalR;
using CalsaBex.SignalR.Hubs;
using System.Linq;
using System.Linq.Expressions;
using System;
using Volo.Abp.Application.Services;
using Volo.Abp.Users;
using Orleans;

using System.Text.Json.Nodes;

namespace CalsaBex.Application.Services;

/// <summary>
/// Session CRUD 应用服务
/// </summary>
public sealed class SessionCrudAppService : ISessionCrudAppService
{
    private const int MaxSessionListCount = 50;

    private readonly ISessionRepository _sessionRepository;
    private readonly IProjectRepository _projectRepository;
    private readonly IGrainFactory _grainFactory;
    private readonly ILogger<SessionCrudAppService> _logger;
    private readonly IMessageService _messageService;
    private readonly ISessionAppService _sessionAppService;
    private readonly IServiceProvider _serviceProvider;
    private readonly Lazy<IProposalSessionCreationService> _proposalSessionCreationService;

    /// <summary>
    /// Resolved on every access rather than at construction, so it reflects the current user of the
    /// scope serving this service. It returns null when no ICurrentUser is registered or the user
    /// is anonymous.
    /// </summary>
    private Guid? CurrentUserId => _serviceProvider.GetService<ICurrentUser>()?.Id;

    private readonly IHeroReferenceResolver? _heroReferenceResolver;

    public SessionCrudAppService(
        ISessionRepository sessionRepository,
        IProjectRepository projectRepository,
        IGrainFactory grainFactory,
        ILogger<SessionCrudAppService> logger,
        IMessageService messageService,
        ISessionAppService sessionAppService,
        IVaultLookup vaultLookup,
        Volo.Abp.DependencyInjection.IRootServiceProvider rootServiceProvider,
        IServiceProvider serviceProvider,
        IProposalSessionCreationService? proposalSessionCreationService = null,
        IHeroReferenceResolver? heroReferenceResolver = null)
    {
        _heroReferenceResolver = heroReferenceResolver;
        _sessionRepository = sessionRepository;
        _projectRepository = projectRepository;
        _grainFactory = grainFactory;
        _logger = logger;
        _messageService = messageService;
        _sessionAppService = sessionAppService;
        _serviceProvider = serviceProvider;
        // Lazy delays building the fallback service and resolving IMonoSpecsService until
        // CreateSession first runs. Requests that never create proposal sessions therefore do not
        // need that dependency registered. The fallback logs to NullLogger, so its log output is
        // discarded.
        _proposalSessionCreationService = new Lazy<IProposalSessionCreationService>(
            () => proposalSessionCreationService ?? new ProposalSessionCreationService(
                projectRepository,
                sessionRepository,
                vaultLookup,
                grainFactory,
                rootServiceProvider,
                _messageService,
                serviceProvider.GetRequiredService<CalsaBex.ClaudeHelper.Services.IMonoSpecsService>(),
                Microsoft.Extensions.Logging.Abstractions.NullLogger<ProposalSessionCreationService>.Instance));
    }

    private static string ResolveSessionTitle(string? title)
    {
        return SessionCreationSupport.ResolveSessionTitle(title);
    }

    private static JsonObject ParseMetadataObject(string? metadata)
    {
        return SessionCreationSupport.ParseMetadataObject(metadata);
    }

    private const string ChatBindingMetadataKey = "chatBinding";
    private const string OriginalChiefComplaintMetadataKey = "originalChiefComplaint";

    public static string? GetOriginalChiefComplaintFromSessionMetadata(string? metadata)
    {
        // A missing key, null JSON or whitespace-only value all yield null. GetValue<string>
        // throws if the stored value is not a JSON string.
        var value = ParseMetadataObject(metadata)[OriginalChiefComplaintMetadataKey]
            ?.GetValue<string>()
            ?.Trim();
        return string.IsNullOrWhiteSpace(value) ? null : value;
    }

    private static SessionResponseDto BuildCreateSessionResponse(
        SessionCreationResult session,
        AIProviderType? chatExecutorType = null,
        ChatHeroSummaryDto? chatHero = null)
    {
        return SessionCreationSupport.BuildCreateSessionResponse(session, chatExecutorType, chatHero);
    }

    public async Task<SessionResponseDto> CreateChatSession(CreateChatSessionRequest request)
    {
        var metadataError = SessionUserMetadata.Validate(request.Metadata);
        if (metadataError != null)
        {
            throw new Volo.Abp.BusinessException(
                "PCode.Session.InvalidUserMetadata",
                metadataError,
                logLevel: LogLevel.Warning);
        }

        // 解析 chat 对话 Hero 引用,再交由 SessionManager 创建会话。
        var resolvedChatHeroId = await ResolveChatHeroIdAsync(request.HeroId, request.HeroName);
        var sessionTitle = ResolveSessionTitle(request.Title);
        var sessionManager = _grainFactory.GetSessionManagerGrain(ProjectId.New(request.ProjectId));
        ChatSessionCreateResult created;
        try
        {
            created = await sessionManager.CreateChatSessionAsync(new ChatSessionCreateCommand
            {
                ProjectId = ProjectId.New(request.ProjectId),
                Title = sessionTitle,
                IsDefaultTitle = request.IsDefaultTitle,
                HeroId = resolvedChatHeroId,
                Metadata = SessionUserMetadata.Write(null, request.Metadata)
            });
        }
        catch (SessionCreationRequestException ex)
        {
            // Creation validation errors become HTTP 400. Any other exception propagates
            // unchanged.
            throw new Microsoft.AspNetCore.Http.BadHttpRequestException(ex.Message, 400);
        }

        // The manager may return the hero binding directly. Only when it does not is the session
        // grain queried, which costs one extra hop. An executor type the manager already supplied
        // is never overwritten.
        var chatHero = created.ChatHero;
        var chatExecutorType = created.ChatExecutorType;
        if (chatHero is null)
        {
            var sessionGrain = _grainFactory.GetSessionGrain(created.Session.SessionId);
            chatHero = await sessionGrain.GetChatHeroAsync();
            chatExecutorType ??= chatHero?.ExecutorType;
        }

        return BuildCreateSessionResponse(created.Session, chatExecutorType, chatHero);
    }

    /// <summary>
    /// 解析聊天会话的 Hero 绑定。优先按名称解析，解析失败时不静默降级。
    /// </summary>
    private async Task<string?> ResolveChatHeroIdAsync(string? heroId, string? heroName)
    {
        // A hero name routes through the resolver, and a failed resolution throws rather than
        // falling back to heroId. Without a name, heroId is passed through unvalidated, and it may
        // be null.
        if (string.IsNullOrWhiteSpace(heroName))
        {
            return heroId;
        }

        // A constructor-injected resolver wins. Otherwise it must be registered in the container,
        // or GetRequiredService throws.
        var resolver = _heroReferenceResolver ?? _serviceProvider.GetRequiredService<IHeroReferenceResolver>();
        var result = await resolver.ResolveAsync(heroId, heroName);
        if (result.IsFailure)
        {
            throw new Volo.Abp.BusinessException(
                "PCode.Session.InvalidHeroReference",
                result.Error,
                logLevel: LogLevel.Warning);
        }

        return result.HeroId;
    }

    public async Task<SessionResponseDto> CreateSession(CreateSessionRequest request, SessionClientOrigin clientOrigin)
    {
        try
        {
            return await _proposalSessionCreationService.Value.CreateAsync(
                request,
                CurrentUserId,
                clientOrigin: clientOrigin);
        }
        catch (SessionCreationRequestException ex)
        {
            throw new Microsoft.AspNetCore.Http.BadHttpRequestException(ex.Message, 400);
        }
    }

    public async Task<SessionResponseDto> GetSession(string sessionId)
    {
        var sessionIdValue = SessionId.From(sessionId);
        return await SessionServiceSupport.RequireSnapshotAsync(_grainFactory, sessionIdValue);
    }

    public async Task<SessionResponseDto> UpdateSession(string sessionId, UpdateSessionRequest request)
    {
        var sessionIdValue = SessionId.From(sessionId);
        var existing = await SessionServiceSupport.RequireSnapshotAsync(_grainFactory, sessionIdValue);
        // Title is trimmed before the emptiness check, so a title of only spaces is rejected with
        // 400. If request.Title is null, Trim throws before that check is reached.
        var trimmedTitle = request.Title.Trim();
        if (string.IsNullOrWhiteSpace(trimmedTitle))
        {
            throw ApiFailure.Create(400, new { error = "Title cannot be empty." });
        }

        var nextMetadata = request.Metadata ?? existing.Metadata;

        // 用户手动修改标题时，向元数据写入标记，使 AI 标题优化不再覆盖该标题。
        if (existing.Type == SessionType.Chat &&
            !string.Equals(trimmedTitle, existing.Title?.Trim(), StringComparison.Ordinal))
        {
            nextMetadata = ConversationTitleOptimizationSessionMetadata.MarkManualRename(nextMetadata);
        }

        // Preserve typed user metadata: an update body that did not carry `metadata`
        // keeps what is already stored instead of wiping it to null.
        nextMetadata = SessionUserMetadata.PreserveStored(nextMetadata, existing.Metadata);

        var sessionGrain = _grainFactory.GetSessionGrain(sessionIdValue);
        var responseDto = await sessionGrain.UpdateSessionAsync(new SessionUpdateCommand
        {
            Title = trimmedTitle,
            Description = request.Description,
            Metadata = nextMetadata,
            Status = request.Status,
            SuppressSessionUpdatedBroadcast = true
        });

        await _messageService.SendSessionUpdatedAsync(sessionIdValue, responseDto);

        return responseDto;
    }

    public async Task<SessionResponseDto> AddSessionUserMetadata(
        string sessionId,
        IReadOnlyDictionary<string, string?> entries)
    {
        var sessionIdValue = SessionId.From(sessionId);
        var existing = await SessionServiceSupport.RequireSnapshotAsync(_grainFactory, sessionIdValue);

        // Validation and change detection run against the snapshot. The grain then receives the
        // raw entries and applies them itself.
        var (_, changed, error) = SessionUserMetadata.AddEntries(existing.Metadata, entries);
        if (error != null)
        {
            throw new Volo.Abp.BusinessException(
                "PCode.Session.InvalidUserMetadata",
                error,
                logLevel: LogLevel.Warning);
        }

        // Skip the write + broadcast entirely when nothing actually changes, so an
        // idempotent re-registration does not turn into a no-op write storm.
        if (!changed)
        {
            return existing;
        }

        var sessionGrain = _grainFactory.GetSessionGrain(sessionIdValue);
        var responseDto = await sessionGrain.AddUserMetadataAsync(entries);

        await _messageService.SendSessionUpdatedAsync(sessionIdValue, responseDto);

        return responseDto;
    }

    public async Task<SessionListResponseDto> GetSessions(
        SessionType? type = null,
        bool? activeOnly = null,
        bool? includeArchived = null,
        Guid? projectId = null,
        List<Guid>? projectIds = null,
        IReadOnlyDictionary<string, string>? userMetadata = null)
    {
        var metadataError = SessionUserMetadata.Validate(userMetadata);
        if (metadataError != null)
        {
            throw new Volo.Abp.BusinessException(
                "PCode.Session.InvalidUserMetadata",
                metadataError,
                logLevel: LogLevel.Warning);
        }
        // Duplicates are removed so that a list repeating one id still counts as a single project.
        // An empty list has Count 0, so it falls through to projectId or the unfiltered queries.
        var distinctProjectIds = projectIds?.Distinct().ToList();
        // A single distinct id takes the ordered-by-code single-project path below. With two or
        // more ids the multi-project query is used instead, and the projectId argument is ignored.
        if (distinctProjectIds is { Count: 1 })
        {
            projectId = distinctProjectIds[0];
        }

        // Step 1: DB query
        List<DomainServices.Session> sessions;
        // On the project paths the type filter runs in memory after loading every session of those
        // projects. Only the type-only path filters in the repository.
        if (distinctProjectIds is { Count: > 1 })
        {
            var projectIdValues = distinctProjectIds.Select(ProjectId.From).ToList();
            sessions = await _sessionRepository.GetSessionsByProjectIdsAsync(projectIdValues);

            if (type.HasValue)
            {
                sessions = sessions.Where(s => s.Type == type.Value).ToList();
            }
        }
        else if (projectId.HasValue)
        {
            var projectIdValue = ProjectId.From(projectId.Value);
            sessions = await _sessionRepository.GetSessionsByProjectIdOrderedByCodeAsync(projectIdValue);

            if (type.HasValue)
            {
                sessions = sessions.Where(s => s.Type == type.Value).ToList();
            }
        }
        else if (type.HasValue)
        {
            sessions = await _sessionRepository.GetSessionsByTypeAsync(type.Value);
        }
        else
        {
            sessions = await _sessionRepository.GetListAsync();
        }

        // Filter by typed user metadata (AND across the supplied key/values).
        if (userMetadata != null && userMetadata.Count > 0)
        {
            sessions = sessions
                .Where(s => SessionUserMetadata.Matches(s.Metadata, userMetadata))
                .ToList();
        }

        // Archived sessions are dropped only when activeOnly is true and includeArchived is not.
        // Passing includeArchived=true cancels activeOnly entirely, and a null flag counts as
        // false.
        if (activeOnly.GetValueOrDefault() && !includeArchived.GetValueOrDefault())
        {
            sessions = sessions.Where(s => s.Status is not (SessionStatus.Archived or SessionStatus.Deleted)).ToList();
        }

        // Step 2: Cache projects in dictionary for O(1) lookup
        var projects = await _projectRepository.GetListAsync();
        var projectMap = projects.ToDictionary(p => p.Id, p => p);

        // Step 3: Sort sessions to prioritize user sessions in the first batch.
        // Move saga worker sessions to the end, after them closed and deleted sessions.
        sessions = sessions.OrderBy(s =>
        {
            if (s.Status is SessionStatus.Archived or SessionStatus.Deleted)
                return 2;
            return SessionUserMetadata.IsSagaWorker(s.Metadata) ? 1 : 0;
        }).ToList();

        // Step 4: Fetch first 50 sessions (deferred loading)
        // Convention: `Archived` sessions do not expose a queue. The
        // repository-restore path legitimately leaves
        // PreviousQueueStatus=Executing on closed sessions so that the restore
        // contract preserves history, but that value must not be surfaced to
        // API consumers as "running". A non-empty queue on a closed session
        // is also no longer actionable, so suppress it for the same reason.
        // One grain hop per session — backlog-aware, so both the retry
        // backoff-window and the manual-retry Failed-row entries are
        // reflected. See PCode.Orleans.SessionFailedEntryRetryPolicy.
        var sessionBatch = sessions.Take(MaxSessionListCount).ToList();
        var nonClosedSessions = sessionBatch
            .Where(s => s.Status != SessionStatus.Archived)
            .ToList();

        // Dictionary building calls each Fetch method at once, which starts the grain call without
        // awaiting it. Keys are session ids, so a duplicate id in the batch would throw
        // ArgumentException.
        var queueCountTasks = nonClosedSessions.ToDictionary(
            s => s.Id,
            s => FetchQueueCountAsync(s.Id));

        // Pending scheduled messages surface a count + next due time on the list
        // summary so the UI can show a "scheduled N" indicator without an extra grain hop.
        var scheduledSummaryTasks = nonClosedSessions.ToDictionary(
            s => s.Id,
            s => FetchScheduledSummaryAsync(s.Id));

        // Only the page that is actually returned in this response needs queue
        // count / scheduled summary / notification push hydration.
        var notificationTasks = sessionBatch.ToDictionary(
            s => s.Id,
            s => FetchNotificationsAsync(s.Id));

        // Chat sessions: fetch the denormalized chat hero binding so the list
        // view can render a hero/model label without a per-session detail fetch.
        // Proposal sessions: fetch per-stage executor mappings so the 永夜星图
        // workflow timeline can render "Stages: Claude Code, OpenCode, Hermes, …"
        // correctly across the whole active workflow execution and saga stages.
        var chatBindingTasks = sessionBatch
            .Where(s => s.Type == SessionType.Chat)
            .ToDictionary(
                s => s.Id,
                s => FetchChatBindingAsync(s.Id));

        var proposalHeroMetadataTasks = sessionBatch
            .Where(s => s.Type == SessionType.Proposal)
            .ToDictionary(
                s => s.Id,
                s => FetchProposalHeroMetadataAsync(s.Id));

        // Wait for all grain calls to complete
        await Task.WhenAll(queueCountTasks.Values);
        await Task.WhenAll(scheduledSummaryTasks.Values);
        await Task.WhenAll(notificationTasks.Values);
        await Task.WhenAll(chatBindingTasks.Values);
        await Task.WhenAll(proposalHeroMetadataTasks.Values);

        // Step 5: Combine all data
        var sessionDtos = sessionBatch.Select(s =>
        {
            // This indexer throws KeyNotFoundException if a session references a project that is
            // not in the project list, which fails the whole request rather than skipping that
            // row.
            var project = projectMap[s.ProjectId]; // O(1) lookup
            // Archived sessions have no entry in the queue and scheduled dictionaries, so
            // TryGetValue falls back to null and the counts show as zero. Reading .Result is
            // non-blocking here because every task was already awaited above.
            var scheduled = scheduledSummaryTasks.TryGetValue(s.Id, out var scheduledTask) ? scheduledTask.Result : null;
            var chatHero = chatBindingTasks.TryGetValue(s.Id, out var chatBindingTask) ? chatBindingTask.Result : null;
            var proposalHeroMetadata = proposalHeroMetadataTasks.TryGetValue(s.Id, out var proposalHeroTask) ? proposalHeroTask.Result : null;
            return new SessionResponseDto
            {
                SessionId = s.Id,
                Title = s.Title,
                Description = s.Description,
                ChiefComplaint = s.ChiefComplaint,
                Type = s.Type,
                Status = s.Status,
                Code = s.Code.Value,
                IsActive = SessionRuntimeState.IsActiveForSummary(s),
                PreviousStatus = SessionRuntimeState.ResolvePreviousStatusForResponse(s),
                LastActiveAt = s.LastActiveAt,
                ProjectId = s.ProjectId,
                ProposalName = s.ProposalName,
                ProjectName = project.Name, // From dictionary, not extra query
                ProjectPath = project.Path, // Include project path for macOS integration
                PendingMessageCount = s.Status == SessionStatus.Archived
                    ? 0
                    : (queueCountTasks.TryGetValue(s.Id, out var queueCountTask) ? queueCountTask.Result : 0),
                ScheduledMessageCount = scheduled?.Count ?? 0,
                NextScheduledAtUtc = scheduled?.NextDueAtUtc,
                WorkingDirectory = s.WorkingDirectory,
                Metadata = s.Metadata,
                ChatExecutorType = chatHero?.ExecutorType,
                ChatHero = chatHero,
                StageExecutorMap = proposalHeroMetadata?.StageExecutorMap,
                StageHeroSelectionMap = proposalHeroMetadata?.StageHeroSelectionMap,
                Notifications = notificationTasks.TryGetValue(s.Id, out var notificationTask) ? notificationTask.Result : null
            };
        }).ToList();

        return new SessionListResponseDto
        {
            Sessions = sessionDtos
        };
    }

    /// <summary>
    /// Fetches the pending queue count for one session by hopping to its grain.
    /// Backlog-aware (counts Pending + Executing + Failed within retry policy),
    /// so the returned figure stays in lockstep with what the user sees in the
    /// chat window. See PCode.Orleans.SessionFailedEntryRetryPolicy.
    /// </summary>
    private async Task<int> FetchQueueCountAsync(SessionId sessionId)
    {
        try
        {
            var sessionGrain = _grainFactory.GetSessionGrain(sessionId);
            return await sessionGrain.GetPendingMessageCountAsync();
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Failed to get queue count for session {SessionId}", sessionId);
            return 0;
        }
    }

    private async Task<ScheduledMessagesSummary> FetchScheduledSummaryAsync(SessionId sessionId)
    {
        try
        {
            var sessionGrain = _grainFactory.GetSessionGrain(sessionId);
            return await sessionGrain.GetScheduledSummaryAsync();
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Failed to get scheduled-message summary for session {SessionId}", sessionId);
            return new ScheduledMessagesSummary { Count = 0, NextDueAtUtc = null };
        }
    }

    private async Task<List<SessionNotificationDto>?> FetchNotificationsAsync(SessionId sessionId)
    {
        try
        {
            var sessionGrain = _grainFactory.GetSessionGrain(sessionId);
            var notifications = await sessionGrain.GetNotificationsAsync();
            return notifications is null || notifications.Count == 0 ? null : notifications;
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Failed to get notifications for session {SessionId}", sessionId);
            return null;
        }
    }

    /// <summary>
    /// Fetches the persisted chat binding for one session by hopping to its grain.
    /// This is the projection source for Session list rows so chat UIs can render
    /// hero/model metadata after a page refresh without a per-session detail query.
    /// </summary>
    private async Task<ChatHeroSummaryDto?> FetchChatBindingAsync(SessionId sessionId)
    {
        try
        {
            var sessionGrain = _grainFactory.GetSessionGrain(sessionId);
            return await sessionGrain.GetChatHeroAsync();
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Failed to get chat binding for session {SessionId}", sessionId);
            return null;
        }
    }

    private async Task<ProposalHeroMetadata> FetchProposalHeroMetadataAsync(SessionId sessionId)
    {
        var sessionGrain = _grainFactory.GetSessionGrain(sessionId);

        Task<Dictionary<string, StageExecutorInfo>> stageExecutorsTask;
        // The two grain calls are started before either is awaited, so they run concurrently. The
        // try blocks here only catch synchronous throws while starting a call. Failures from the
        // calls themselves surface at the awaits below.
        try
        {
            stageExecutorsTask = sessionGrain.GetAllStageExecutorsAsync();
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Failed to start proposal stage executor lookup for session {SessionId}", sessionId);
            stageExecutorsTask = Task.FromResult(new Dictionary<string, StageExecutorInfo>());
        }

        Task<Dictionary<string, StageHeroSelectionDto>> stageSelectionsTask;
        try
        {
            stageSelectionsTask = sessionGrain.GetAllStageHeroSelectionsAsync();
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Failed to start proposal stage hero selection lookup for session {SessionId}", sessionId);
            stageSelectionsTask = Task.FromResult(new Dictionary<string, StageHeroSelectionDto>());
        }

        Dictionary<string, StageExecutorInfoDto>? stageExecutorMap = null;
        Dictionary<string, StageHeroSelectionDto>? stageHeroSelectionMap = null;

        try
        {
            var stageExecutors = await stageExecutorsTask;
            // Empty maps become null so the response omits the field instead of sending an empty
            // object, the same convention FetchNotificationsAsync uses.
            if (stageExecutors.Count > 0)
            {
                stageExecutorMap = stageExecutors.ToDictionary(
                    kvp => kvp.Key,
                    kvp => new StageExecutorInfoDto
                    {
                        ProviderType = kvp.Value.ProviderType,
                        LastUpdated = kvp.Value.LastUpdated
                    });
            }
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Failed to get proposal stage executors for session {SessionId}", sessionId);
        }

        try
        {
            var stageSelections = await stageSelectionsTask;
            if (stageSelections.Count > 0)
            {
                stageHeroSelectionMap = stageSelections;
            }
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Failed to get proposal stage hero selections for session {SessionId}", sessionId);
        }

        return new ProposalHeroMetadata(stageExecutorMap, stageHeroSelectionMap);
    }

    public async Task<SimpleMessageResponseDto> DeleteSession(string sessionId, bool deleteFiles = false)
    {
        var sessionIdValue = SessionId.From(sessionId);
        // The snapshot is read before deleting, both to fail early on a missing session and to
        // know its type.
        var sessionSnapshot = await SessionServiceSupport.RequireSnapshotAsync(_grainFactory, sessionIdValue);

        try
        {
            // deleteFiles parameter only applies to Proposal sessions (temporary workspaces).
            // For Chat sessions (project-bound), file cleanup should be handled via Project deletion.
            var effectiveDeleteFiles = sessionSnapshot.Type == SessionType.Proposal && deleteFiles;

            // Log debug message if deleteFiles is true but session is Chat type (will be ignored)
            if (sessionSnapshot.Type == SessionType.Chat && deleteFiles)
            {
                _logger.LogDebug(
                    "Ignoring deleteFiles parameter for Chat session {SessionId} (SessionType: {SessionType}). " +
                    "File deletion is only applicable to Proposal sessions.",
                    sessionId, sessionSnapshot.Type);
            }

            await _sessionAppService.DeleteSessionAsync(sessionIdValue, effectiveDeleteFiles);

            var hubContext = _serviceProvider.GetRequiredService<IHubContext<MessageHub>>();
            // The broadcast goes to all connected clients, not only members of the session, and
            // only after the delete succeeded.
            await hubContext.Clients.All.SendAsync("SessionDeleted", new { sessionId = sessionIdValue.Value });

            return new SimpleMessageResponseDto
            {
                Message = "Session deleted successfully"
            };
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to delete session {SessionId}", sessionId);
            throw ApiFailure.Create(status: 500, new ErrorDto { Error = "Failed to delete session" });
        }
    }

    private sealed record ProposalHeroMetadata(
        Dictionary<string, StageExecutorInfoDto>? StageExecutorMap,
        Dictionary<string, StageHeroSelectionDto>? StageHeroSelectionMap);
}
