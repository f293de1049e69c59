/*
 * Handles the message queue of a session: it cancels a queued message by index and posts new chat
 * messages. Both paths check that the session exists through a snapshot before calling the session
 * grain. PostMessage hands its work to InternalPostMessage, which rebuilds hero and executor
 * metadata overrides from the values stored on the session and sends them to the grain with the
 * message.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Orleans;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.DomainServices;
using CalsaBex.Models;
using CalsaBex.Orleans;

namespace CalsaBex.Web.Controllers;

/// <summary>
/// Sessions Features: File Operations,Lifecycle Management,Message Queue Management,
/// </summary>
public partial class SessionsController
{
    /// <summary>
    /// 取消待處理消息
    /// </summary>
    [HttpDelete("{sessionId:guid}/queue/{queueIndex:int}")]
    [ProducesResponseType(typeof(CancelPendingMessageDto), 200)]
    [ProducesResponseType(400)]
    [ProducesResponseType(404)]
    [ProducesResponseType(typeof(ErrorDto), 500)]
    [Produces("application/json")]
    public async Task<ActionResult<CancelPendingMessageDto>> CancelPendingMessage(Guid sessionId, int queueIndex)
    {
        var sessionIdValue = SessionId.New(sessionId);

        // 查詢 session 確認是否存在
        var (isValid, _, errorResult) = await RequireSessionSnapshotAsync(sessionIdValue);
        if (!isValid)
        {
            return errorResult!;
        }

        // Only the lower bound is checked here; whether the index fits the queue is decided by the
        // grain's cancel result below.
        if (queueIndex < 0)
        {
            return BadRequest(new CancelPendingMessageDto
            {
                SessionId = sessionId.ToString(),
                Success = false,
                QueueIndex = queueIndex,
                RemainingCount = 0,
                Message = "Queue index cannot be negative"
            });
        }

        try
        {
            var sessionGrain = _grainFactory.GetSessionGrain(sessionIdValue);
            var cancelled = await sessionGrain.CancelPendingMessageAsync(queueIndex);
            // The queue status is read after the cancel attempt, so RemainingCount reflects the
            // queue as it stands after that call.
            var queueStatus = await sessionGrain.GetQueueStatusAsync();

            if (cancelled)
            {
                return Ok(new CancelPendingMessageDto
                {
                    SessionId = sessionId.ToString(),
                    Success = true,
                    QueueIndex = queueIndex,
                    RemainingCount = queueStatus.Count,
                    Message = $"Message at position {queueIndex} cancelled successfully"
                });
            }
            else
            {
                // A false result from the grain is reported as an invalid index, with the current
                // queue size in the message to help the client choose a valid position.
                return BadRequest(new CancelPendingMessageDto
                {
                    SessionId = sessionId.ToString(),
                    Success = false,
                    QueueIndex = queueIndex,
                    RemainingCount = queueStatus.Count,
                    Message = $"Invalid queue index: {queueIndex}. Queue size: {queueStatus.Count}"
                });
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to cancel pending message for session {SessionId}, index {QueueIndex}", sessionId, queueIndex);
            // RemainingCount is 0 here because the queue status could not be read reliably after
            // the exception.
            return StatusCode(500, new CancelPendingMessageDto
            {
                SessionId = sessionId.ToString(),
                Success = false,
                QueueIndex = queueIndex,
                RemainingCount = 0,
                Message = "Failed to cancel message"
            });
        }
    }
    /// <summary>
    /// 內部消息發送方法 - 接受任意 ISessionRepository 實現
    /// </summary>
    private async Task<PostMessageResponseDto> InternalPostMessage(
        ISessionRepository sessionRepository,
        IGrainFactory grainFactory,
        Guid sessionId,
        PostMessageRequest request)
    {
        var sessionIdValue = SessionId.New(sessionId);

        // 查詢 session 確認是否存在 (使用 GAgent aggregate)
        var sessionDto = await TryGetSessionSnapshotAsync(sessionIdValue);
        if (sessionDto == null)
        {
            // This method returns a DTO rather than an ActionResult, so a missing session is
            // reported by throwing BadHttpRequestException with status 404.
            throw new BadHttpRequestException($"Session with ID '{sessionId}' not found", 404);
        }

        // 使用 Session Grain 處理消息
        var sessionGrain = grainFactory.GetSessionGrain(sessionIdValue);

        // 讀取已綁定並持久化到 session aggregate 的 hero/executor metadata。
        Dictionary<string, string>? metadataOverrides = null;
        var chatHeroId = GetChatHeroIdFromSessionMetadata(sessionDto.Metadata);
        var storedExecutorType = GetChatExecutorTypeFromSessionMetadata(sessionDto.Metadata);

        // A stored hero id is validated again on every send, and a null validation result throws
        // 400, so no message goes out with a hero binding that no longer validates.
        if (!string.IsNullOrWhiteSpace(chatHeroId))
        {
            metadataOverrides = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                [ChatHeroIdMetadataKey] = await ValidateBoundChatHeroAsync(chatHeroId)
                    ?? throw new BadHttpRequestException("Stored chat hero is invalid.", 400)
            };
        }

        // 恢復優先層:request > stored session metadata。
        var effectiveExecutorType = request.ExecutorType ?? storedExecutorType;
        // The request's executor type takes precedence over the stored one; for example, a null
        // request value with a stored value set uses the stored value, written as the enum name.
        if (effectiveExecutorType != null)
        {
            // The dictionary is created here only when no hero override exists, and its keys are
            // case-insensitive in both places it is built.
            metadataOverrides ??= new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            metadataOverrides[ChatExecutorTypeMetadataKey] = effectiveExecutorType.Value.ToString();
        }

        // The raw request.ExecutorType is passed alongside the overrides, which hold the effective
        // value after the stored fallback.
        await sessionGrain.SendChatMessageAsync(request.Content, request.Mode, request.ExecutorType, metadataOverrides);

        return new PostMessageResponseDto
        {
            Message = "Message sent successfully"
        };
    }

    [HttpPost("{sessionId:guid}/messages")]
    public async Task<PostMessageResponseDto> PostMessage(Guid sessionId, [FromBody] PostMessageRequest request)
    {
        // The action passes the controller's repository and grain factory into
        // InternalPostMessage, so errors raised there surface as BadHttpRequestException status
        // codes.
        var result = await InternalPostMessage(_sessionRepository, _grainFactory, sessionId, request);
        return result;
    }

}
