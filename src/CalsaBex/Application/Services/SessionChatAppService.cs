/*
 * Archives Chat sessions through Orleans. The session snapshot is fetched first: a missing session
 * becomes a 404 business exception and a non-Chat session a 400. Only then is the session grain
 * asked to archive. Any exception from that archive call is logged and replaced by a generic 500,
 * while the 404 and 400 checks sit outside the try block and reach the caller unchanged.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Orleans;
using CalsaBex.Application.Contracts;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.Models;
using CalsaBex.Orleans;
using Volo.Abp;

namespace CalsaBex.Application.Services;

/// <summary>
/// Application service for Session Chat operations
/// </summary>
public sealed class SessionChatAppService : ISessionChatAppService
{
    private readonly IGrainFactory _grainFactory;
    private readonly ILogger<SessionChatAppService> _logger;

    public SessionChatAppService(IGrainFactory grainFactory, ILogger<SessionChatAppService> logger)
    {
        _grainFactory = grainFactory;
        _logger = logger;
    }

    public async Task<SimpleMessageResponseDto> ArchiveChatSession(Guid sessionId)
    {
        // The same SessionId value is used for both the snapshot lookup and the grain call.
        var sessionIdValue = SessionId.New(sessionId);

        // Get session snapshot for validation
        var session = await SessionServiceSupport.TryGetSnapshotAsync(_grainFactory, sessionIdValue);
        if (session == null)
        {
            _logger.LogDebug("ArchiveChatSession: Session {SessionId} not found", sessionId);
            throw new BusinessException(ApiFailure.CodeFor(StatusCodes.Status404NotFound), "Not Found");
        }

        // Verify this is a chat session
        if (session.Type != SessionType.Chat)
        {
            _logger.LogDebug("ArchiveChatSession: Session {SessionId} is not a Chat session, type is {SessionType}", sessionId, session.Type);
            throw ApiFailure.Create(StatusCodes.Status400BadRequest, new ErrorDto { Error = $"Only Chat sessions can be archived using this endpoint. Session type is {session.Type}" });
        }

        // Archive the chat
        try
        {
            _logger.LogDebug("Archiving chat session {SessionId}", sessionId);
            await _grainFactory.GetSessionGrain(sessionIdValue).ArchiveChatAsync(sessionIdValue);

            _logger.LogDebug("Chat session {SessionId} archived successfully", sessionId);
            return new SimpleMessageResponseDto
            {
                Message = "Chat session archived successfully"
            };
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to archive chat session {SessionId}", sessionId);
            // The caught exception is logged above but not attached, so callers see only the
            // generic 500 message.
            throw ApiFailure.Create(StatusCodes.Status500InternalServerError, new ErrorDto { Error = "Failed to archive chat session" });
        }
    }
}
