/*
 * Backs the session management endpoints of SessionsController: update, filtered listing, delete,
 * cancel and processing status. The single-session endpoints first call
 * RequireSessionSnapshotAsync and return its action result when the session is not found, then
 * work through the session's Orleans grain. Listing chooses a repository query from the filters
 * and caps the result at MaxSessionListCount. It then starts the grain lookups for queue counts,
 * chat heroes and proposal stage maps together, and builds DTOs once all of them finish. The fetch
 * helpers log grain failures and return defaults, so a listing does not fail when a single grain
 * fails.
 */
using System.Linq;
using System.Text.Json;
using CalsaBex.Application.Contracts;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.DomainServices;
using CalsaBex.Models;
using CalsaBex.Orleans;
using CalsaBex.SignalR.Hubs;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Volo.Abp.AspNetCore.Mvc;
using Volo.Abp.Domain.Repositories;

namespace CalsaBex.Web.Controllers;

/// <summary>
/// Session management API controller
/// Handles session lifecycle operations via SessionAppService and SessionGrain
/// </summary>
public partial class SessionsController : AbpControllerBase
{
    /// <summary>
    /// Update session details
    /// </summary>
    [HttpPut("{sessionId}")]
    public async Task<IActionResult> UpdateSession(
        string sessionId,
        [FromBody] UpdateSessionRequest request)
    {
        var sessionIdValue = SessionId.From(sessionId);
        // Only existence matters here; the snapshot itself is discarded.
        var (found, _, actionResult) = await RequireSessionSnapshotAsync(sessionIdValue);
        if (!found)
        {
            // When found is false the helper is expected to supply the response, so it is returned
            // unchanged.
            return actionResult!;
        }

        // Trimming happens before the emptiness check, so a title of "   " becomes "" and gets a
        // 400, and the trimmed text is what the grain stores; Description, Metadata and Status are
        // passed through untouched.
        var normalizedTitle = request.Title.Trim();
        if (string.IsNullOrWhiteSpace(normalizedTitle))
        {
            return BadRequest(new { error = "Title cannot be empty." });
        }

        var grain = _grainFactory.GetSessionGrain(sessionIdValue);
        // The grain's update result is returned as the response body without reshaping.
        var result = await grain.UpdateSessionAsync(new SessionUpdateCommand
        {
            Title = normalizedTitle,
            Description = request.Description,
            Metadata = request.Metadata,
            Status = request.Status
        });

        return Ok(result);
    }

    /// <summary>
    /// Get all sessions with optional filters
    /// </summary>
    [HttpGet]
    public async Task<SessionListResponseDto> GetSessions(
        [FromQuery] SessionType? type = null,
        [FromQuery] bool? activeOnly = null,
        [FromQuery] bool? includeArchived = null,
        [FromQuery] Guid? projectId = null,
        [FromQuery] List<Guid>? projectIds = null)
    {
        // 根据筛选条件获取会话
        List<Session> sessions;

        // 如果有多个 projectIds,使用批量查询
        if (projectIds != null && projectIds.Count > 1)
        {
            // Only more than one projectIds value takes the batch path; a single-entry projectIds
            // list takes the single-project path below when projectId is not given.
            var projectIdValues = projectIds.Select(ProjectId.From).ToList();
            // This path runs only when projectIds holds two or more entries, and it takes
            // precedence over projectId.
            sessions = await _sessionRepository.GetSessionsByProjectIdsAsync(projectIdValues);

            // 如果还有 type 筛选,再过滤
            if (type.HasValue)
            {
                // The type filter is applied in memory after the batch fetch.
                sessions = sessions.Where(s => s.Type == type.Value).ToList();
            }
        }
        // 如果只有一个 projectId（向后兼容）,使用原有逻辑
        else if (projectId.HasValue || projectIds?.Count == 1)
        {
            // projectId wins over projectIds[0] when both are present, e.g. projectId=A with
            // projectIds=[B] lists only A's sessions, ordered by code.
            var projectIdValue = ProjectId.From(projectId ?? projectIds![0]);
            sessions = await _sessionRepository.GetSessionsByProjectIdOrderedByCodeAsync(projectIdValue);

            // 如果还有 type 筛选,再过滤
            if (type.HasValue)
            {
                sessions = sessions.Where(s => s.Type == type.Value).ToList();
            }
        }
        // 如果按类型过滤
        else if (type.HasValue)
        {
            // Reached only with no project filter at all.
            sessions = await _sessionRepository.GetSessionsByTypeAsync(type.Value);
        }
        // 否则获取所有会话
        else
        {
            // No filters: every session is loaded and then capped further down.
            sessions = await _sessionRepository.GetListAsync();
        }

        // Only archived sessions are removed, and only when activeOnly is true and includeArchived
        // is not true; activeOnly=true with includeArchived=true keeps them, and activeOnly null
        // or false never filters.
        if (activeOnly == true && includeArchived != true)
        {
            sessions = sessions.Where(s => s.Status != SessionStatus.Archived).ToList();
        }

        // 批量获取项目信息以避免 N+1 查询
        var projectEntities = await _projectRepository.GetListAsync();
        // All projects are loaded once and mapped by Id, so each DTO below finds its project name
        // and path without a query per session.
        var projectMap = projectEntities.ToDictionary(p => p.Id, p => p);

        // 应用 MaxSessionListCount 限制并预先扇形查 grain 数据以提升性能
        var sessionBatch = sessions.Take(MaxSessionListCount).ToList();

        // 只为非归档会话获取队列计数(性能优化)
        var activeSessions = sessionBatch.Where(s => s.Status != SessionStatus.Archived).ToList();
        // Each fetch task starts as the dictionary is built, so all grain calls for the batch run
        // at the same time; archived sessions get no task and their count later stays 0.
        var queueCountTasks = activeSessions.ToDictionary(s => s.Id, s => FetchQueueCountAsync(s.Id));
        // Only Chat sessions get a hero lookup.
        var chatBindingTasks = sessionBatch
            .Where(s => s.Type == SessionType.Chat)
            .ToDictionary(s => s.Id, s => FetchChatBindingAsync(s.Id));
        // Only Proposal sessions get a stage-map lookup.
        var proposalHeroMetadataTasks = sessionBatch
            .Where(s => s.Type == SessionType.Proposal)
            .ToDictionary(s => s.Id, s => FetchProposalHeroMetadataAsync(s.Id));

        // The tasks are already running, so these three awaits together wait only as long as the
        // slowest lookup.
        await Task.WhenAll(queueCountTasks.Values);
        await Task.WhenAll(chatBindingTasks.Values);
        await Task.WhenAll(proposalHeroMetadataTasks.Values);

        var dtos = sessionBatch.Select(s =>
        {
            // Every listed session's ProjectId must be present in projectMap; the indexer throws
            // otherwise.
            var project = projectMap[s.ProjectId];
            // .Result does not block here because every task in these dictionaries finished at the
            // awaits above; a session without an entry gets null.
            var chatHero = chatBindingTasks.TryGetValue(s.Id, out var chatHeroTask) ? chatHeroTask.Result : null;
            var proposalMetadata = proposalHeroMetadataTasks.TryGetValue(s.Id, out var proposalMetadataTask)
                ? proposalMetadataTask.Result
                : null;
            // PendingMessageCount is 0 for archived sessions, and also when no queue task exists;
            // LastActiveAt comes from the stored entity rather than the grain.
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
                LastActiveAt = s.LastActiveAt, // Use database value instead of grain query
                ProjectId = s.ProjectId,
                ProposalName = s.ProposalName,
                ProjectName = project.Name,
                ProjectPath = project.Path,
                PendingMessageCount = s.Status == SessionStatus.Archived
                    ? 0
                    : queueCountTasks.TryGetValue(s.Id, out var queueCountTask)
                        ? queueCountTask.Result
                        : 0,
                EnableIndependentWorkspace = s.EnableIndependentWorkspace,
                WorkingDirectory = s.WorkingDirectory,
                BaseBranch = s.BaseBranch,
                Metadata = s.Metadata,
                IsMonoSpecs = false,
                ChatExecutorType = ResolveChatExecutorType(chatHero, s.Metadata),
                ChatHero = chatHero,
                StageExecutorMap = proposalMetadata?.StageExecutorMap,
                StageHeroSelectionMap = proposalMetadata?.StageHeroSelectionMap
            };
        }).ToList();

        // The DTO list follows the order of the capped session list.
        return new SessionListResponseDto
        {
            Sessions = dtos
        };
    }

    /// <summary>
    /// 获取单个会话的 pending 消息数量（带错误处理）
    /// </summary>
    private async Task<int> FetchQueueCountAsync(SessionId sessionId)
    {
        // A failure is logged and reported as 0, so a failed lookup looks the same as an empty
        // queue to the caller.
        try
        {
            var grain = _grainFactory.GetSessionGrain(sessionId);
            return await grain.GetPendingMessageCountAsync();
        }
        catch (Exception ex)
        {
            // The session id goes in as a structured log property.
            _logger.LogWarning(ex, "Failed to get queue count for session {SessionId}", sessionId);
            return 0;
        }
    }

    /// <summary>
    /// 获取 Chat 会话的默认执行器绑定（带错误处理）
    /// </summary>
    private async Task<ChatHeroSummaryDto?> FetchChatBindingAsync(SessionId sessionId)
    {
        // A failure yields null, which ResolveChatExecutorType treats as "no hero" and falls back
        // to metadata.
        try
        {
            var grain = _grainFactory.GetSessionGrain(sessionId);
            return await grain.GetChatHeroAsync();
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Failed to get chat binding for session {SessionId}", sessionId);
            return null;
        }
    }

    /// <summary>
    /// The hero's ExecutorType takes precedence; session metadata is used when there is no hero or
    /// the hero has no executor type.
    /// </summary>
    private static AIProviderType? ResolveChatExecutorType(ChatHeroSummaryDto? chatHero, string? metadata)
        => chatHero?.ExecutorType ?? GetChatExecutorTypeFromSessionMetadata(metadata);

    /// <summary>
    /// 获取 Proposal 会话的 stage executor / hero 选择映射（带错误处理）。
    /// </summary>
    private async Task<ProposalHeroMetadata> FetchProposalHeroMetadataAsync(SessionId sessionId)
    {
        // Both stage lookups below use this one grain reference.
        var grain = _grainFactory.GetSessionGrain(sessionId);

        // Start both lookups upfront, then await each inside its own try-block,
        // so that a failure in one lookup does not discard the result of the other.
        Task<Dictionary<string, StageExecutorInfo>> executorTask;
        // This catches only synchronous throws while starting the call; failures of the running
        // task surface at the await further down.
        try
        {
            executorTask = grain.GetAllStageExecutorsAsync();
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Failed to start proposal stage executor lookup for session {SessionId}", sessionId);
            // The empty fallback reaches the Count check below, so stageExecutorMap stays null.
            executorTask = Task.FromResult(new Dictionary<string, StageExecutorInfo>());
        }

        Task<Dictionary<string, StageHeroSelectionDto>> stageSelectionsTask;
        try
        {
            stageSelectionsTask = grain.GetAllStageHeroSelectionsAsync();
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Failed to start proposal stage hero selection lookup for session {SessionId}", sessionId);
            stageSelectionsTask = Task.FromResult(new Dictionary<string, StageHeroSelectionDto>());
        }

        // Null means no data: a failed lookup and an empty result both leave these null in the
        // DTO.
        Dictionary<string, StageExecutorInfoDto>? stageExecutorMap = null;
        Dictionary<string, StageHeroSelectionDto>? stageHeroSelectionMap = null;

        try
        {
            var rawMap = await executorTask;
            // Only ProviderType and LastUpdated are copied into the DTO form of each entry.
            if (rawMap.Count > 0)
            {
                stageExecutorMap = rawMap.ToDictionary(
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
            // This is awaited in its own try, so an executor failure above does not lose the
            // selections.
            var rawStageSelections = await stageSelectionsTask;
            if (rawStageSelections.Count > 0)
            {
                // The grain's dictionary is handed on as is, with no conversion.
                stageHeroSelectionMap = rawStageSelections;
            }
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Failed to get proposal stage hero selections for session {SessionId}", sessionId);
        }

        // Either map may be null on its own, depending on which lookup failed or came back empty.
        return new ProposalHeroMetadata(stageExecutorMap, stageHeroSelectionMap);
    }

    /// <summary>
    /// Delete a session (SessionAppService based version)
    /// </summary>
    [HttpDelete("{sessionId}")]
    [ProducesResponseType(typeof(SimpleMessageResponseDto), 200)]
    [ProducesResponseType(404)]
    [ProducesResponseType(typeof(ErrorDto), 500)]
    [Produces("application/json")]
    public async Task<ActionResult<SimpleMessageResponseDto>> DeleteSession(
        string sessionId,
        [FromQuery] bool deleteFiles = false)
    {
        var sessionIdValue = SessionId.From(sessionId);
        // The snapshot is kept here because the workspace and type decisions below depend on it.
        var (found, session, actionResult) = await RequireSessionSnapshotAsync(sessionIdValue);
        if (!found)
        {
            return actionResult!;
        }

        try
        {
            // 如果会话启用了独立工作空间,先清理工作空间
            if (session.EnableIndependentWorkspace && !string.IsNullOrEmpty(session.WorkingDirectory))
            {
                _logger.LogInformation("Auto-cleaning workspace for session {SessionId}", sessionId);
                await _workspaceService.DeleteWorkspaceAsync(RehydrateSession(session));
            }

            // Determine if we should delete files based on session type
            bool shouldDeleteFiles = session.Type == SessionType.Proposal && deleteFiles;

            // Only Chat sessions get this log; other non-Proposal types ignore deleteFiles without
            // a message.
            if (session.Type == SessionType.Chat && deleteFiles)
            {
                _logger.LogInformation("Ignoring deleteFiles parameter for Chat session {SessionId} (SessionType: {SessionType}). File deletion is only applicable to Proposal sessions.",
                    sessionId, session.Type);
            }

            // The app service performs the actual removal, with the file flag already computed
            // above.
            await _sessionAppService.DeleteSessionAsync(sessionIdValue, shouldDeleteFiles);

            // 发送 SignalR 事件通知所有客户端会话已删除
            var hubContext = HttpContext.RequestServices.GetRequiredService<IHubContext<MessageHub>>();
            // The event goes to every connected client; because it sits inside the try, a send
            // failure after a completed delete still produces the 500 response.
            await hubContext.Clients.All.SendAsync("SessionDeleted", new { sessionId = sessionIdValue.Value });

            // Success returns a fixed message and does not echo the id.
            return Ok(new SimpleMessageResponseDto { Message = "Session deleted successfully" });
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to delete session {SessionId}", sessionId);
            // Clients get a generic error; the exception details go only to the log.
            return StatusCode(500, new ErrorDto { Error = "Failed to delete session" });
        }
    }

    /// <summary>
    /// Cancel all queued and in-progress messages for a session.
    /// Clears the message queue and cancels any active AI processing.
    /// </summary>
    [HttpPost("{sessionId:guid}/cancel")]
    [ProducesResponseType(typeof(CancelSessionResponseDto), 200)]
    [ProducesResponseType(404)]
    [ProducesResponseType(typeof(ErrorDto), 500)]
    [Produces("application/json")]
    public async Task<ActionResult<CancelSessionResponseDto>> CancelSession(Guid sessionId)
    {
        // The route's guid constraint means only well-formed GUIDs reach this point.
        var sessionIdValue = SessionId.New(sessionId);
        var (found, _, actionResult) = await RequireSessionSnapshotAsync(sessionIdValue);
        if (!found)
        {
            return actionResult!;
        }

        try
        {
            var sessionGrain = _grainFactory.GetSessionGrain(sessionIdValue);
            // The grain clears the queue and cancels processing; no result is read from it.
            await sessionGrain.CancelSessionAsync();

            // CancelledAt is the controller's UTC clock at response time, not a time reported by
            // the grain.
            var response = new CancelSessionResponseDto
            {
                SessionId = sessionId.ToString(),
                Status = "Cancelled",
                CancelledAt = DateTime.UtcNow
            };

            return Ok(response);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to cancel session {SessionId}", sessionId);
            // A grain failure becomes a 500 with a generic error.
            return StatusCode(500, new ErrorDto { Error = "Failed to cancel session" });
        }
    }

    /// <summary>
    /// Get the current processing status and queue details for a session.
    /// </summary>
    [HttpGet("{sessionId:guid}/processing-status")]
    [ProducesResponseType(typeof(ProcessingStatusDto), 200)]
    [ProducesResponseType(404)]
    [ProducesResponseType(typeof(ErrorDto), 500)]
    [Produces("application/json")]
    public async Task<ActionResult<ProcessingStatusDto>> GetProcessingStatus(Guid sessionId)
    {
        // The id comes from the guid-constrained route value, as in CancelSession.
        var sessionIdValue = SessionId.New(sessionId);
        var (found, _, actionResult) = await RequireSessionSnapshotAsync(sessionIdValue);
        if (!found)
        {
            return actionResult!;
        }

        try
        {
            var sessionGrain = _grainFactory.GetSessionGrain(sessionIdValue);
            // Queue status and processing flag come from two separate grain calls, so they may
            // reflect slightly different moments.
            var queueStatus = await sessionGrain.GetQueueStatusAsync();
            var isProcessing = await sessionGrain.GetProcessingStatusAsync();

            // QueuedMessageCount is taken from queueStatus.Count, not from the length of Messages,
            // and Mode is sent as its integer value.
            var response = new ProcessingStatusDto
            {
                SessionId = sessionId.ToString(),
                IsProcessing = isProcessing,
                QueuedMessageCount = queueStatus.Count,
                QueueMessages = queueStatus.Messages.Select(m => new QueueMessageSummaryDto
                {
                    Index = m.Index,
                    Mode = (int)m.Mode,
                    QueuedAt = m.QueuedAt,
                    ContentPreview = m.ContentPreview,
                }).ToList()
            };

            return Ok(response);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to get processing status for session {SessionId}", sessionId);
            // Any failure in either grain call ends here as a 500.
            return StatusCode(500, new ErrorDto { Error = "Failed to get processing status" });
        }
    }
}
